using System;
using System.Windows.Forms;
using LibCommon;

namespace XML2TXT
{
	/// <summary>
	/// Static holder for parsed command-line options. Parse must run before the accessors, and
	/// Validate before IsValid.
	/// </summary>
	internal class CommandLineParams
	{
		public static readonly string HelpTip = "For command line help, " +
			"run \"XML2TXT.exe /?\".";

		// command line parameters that are taken as they appear
		// on the command line to save space
		private static readonly string HelpArg = "?";
		private static readonly string HelpArg2 = "Help";
		private static readonly string MsgArg = "Dialogs";
		private static readonly string XmlArg = "XML";
		private static readonly string DeleteArg = "Delete";

		// command line parameters with explicit casing
		private static readonly string FormatFolderArg = "FormatFolder";
		private static readonly string LogFileArg = "Log";
		private static readonly string ExtensionArg = "Extension";

		private static readonly char ArgDelimiter = '/';
		private static readonly char ValDelimiter = '=';

		// The result of the command line parsing
		private static bool mIsValid = false;

		private static YACLAP.ArgParser mArgParser;

		// Params initialized from command line
		private static string mXmlFileName = "";
		private static string mFormatFolder = "";
		private static string mLogFileName = "";
		private static string mExtension = ".dd";	// default value, may be overridden

		// If /? or /help is specified, this is set to true.
		private static bool mShowHelp = false;
		
		// If /Dialogs is specified, this is set to true.
		private static bool mShowDialogs = false;

		// If /Delete is specified, the XML file will be deleted.
		private static bool mDeleteXML = false;


		/// <summary>
		/// Parses the specified command line parameters.  This should be
		/// called before using any of the accessors of this class.
		/// </summary>
		/// <param name="clParams">
		/// The array of command line parameter strings passed to Main.
		/// </param>
		public static void Parse(string[] clParams)
		{
			try
			{
				// Look for help parameters first
				int nParams = clParams.GetLength(0);
				// This pre-scan matches exact flags case-insensitively. Help returns immediately,
				// so flags after /? are not scanned and the parser is never built.
				for (int i = 0; i < nParams; i++)
				{
					string lowerClParam = clParams[i].ToLower();

					if (lowerClParam == ArgDelimiter.ToString() + HelpArg.ToLower() ||
						lowerClParam == ArgDelimiter.ToString() + HelpArg2.ToLower())
					{
						mShowHelp = true;
						return;
					}

					if (lowerClParam == ArgDelimiter.ToString() + MsgArg.ToLower())
					{
						mShowDialogs = true;
					}

					if (lowerClParam == ArgDelimiter.ToString() + DeleteArg.ToLower())
					{
						mDeleteXML = true;
					}
				}

				// Parse parameters using the YACLAP utility, since it handles parameters
				// in indirect files which may be specified on the command line.
				mArgParser = new YACLAP.ArgParser(clParams, ArgDelimiter, ValDelimiter);

				// The parser lowercases names, so keys are looked up in lower case. A missing
				// argument yields an empty pair whose Value is "", so these never become null.
				mXmlFileName = mArgParser[XmlArg.ToLower()].Value;
				mFormatFolder = mArgParser[FormatFolderArg.ToLower()].Value;
				mLogFileName = mArgParser[LogFileArg.ToLower()].Value;

				string sExtension = mArgParser[ExtensionArg.ToLower()].Value;
				if (sExtension != "")
				{
					mExtension = sExtension;

					// Makes sure the extension starts with a dot: "txt" becomes ".txt".
					if (mExtension.Substring(0, 1) != ".")
					{
						mExtension = "." + mExtension;
					}
				}
			}
			catch (System.Exception e)
			{
				throw new LibCommon.SException("Command line could not be parsed. " +
					HelpTip + " Exception information: " + e.Message);
			}
		}	// end Parse()
		
		public static void Validate()
		{
			// Check that parameters are valid and consistent
			if (mXmlFileName == "")
			{
				throw new LibCommon.SException("The \"" +
					ArgDelimiter + XmlArg +
					"\" command line argument was not specified. " + HelpTip);
			}

			// If we got this far, the command line is OK
			mIsValid = true;
		}

		/// <summary>
		/// Called if XML2TXT.exe /? (or /help) is specified.
		/// </summary>
		public static void ShowHelp()
		{
			string msgText;
			string msgHeader = LibCommon.Constants.UtilityName + " Command Line Help";

			// For localization, place strings into the following string variables
			string xmlParam = ArgDelimiter + XmlArg + ValDelimiter + "\"...\"";
			string fmtFolderParam = ArgDelimiter + FormatFolderArg + ValDelimiter + "\"...\"";
			string logParam = ArgDelimiter + LogFileArg + ValDelimiter + "\"...\"";
			string ExtensionParam = ArgDelimiter + ExtensionArg + ValDelimiter + "\"...\"";
			string msgParam = ArgDelimiter + MsgArg;
			string deleteParam = ArgDelimiter + DeleteArg;

			string tbTitle = "Command Line Syntax\n\n";
			string tbSyntax =
				tbTitle +
				LibCommon.Constants.UtilityName + ".exe " +
				xmlParam + " " +
				fmtFolderParam + " " +
				"[" + logParam + "] " +
				"[" + ExtensionParam + "] " +
				"[" + msgParam + "] " +
				"[" + deleteParam + "]   ";

			string msg_xml =
				ArgDelimiter + XmlArg + " (required)\n" +
				"The full filename of the XML file to be processed by " +
				LibCommon.Constants.UtilityName + ".";

			string msg_fmtfldr =
				ArgDelimiter + FormatFolderArg + " (required)\n" +
				"The path which contains the seeded default label format files.";

			string msg_log =
				ArgDelimiter + LogFileArg + "\n" +
				"The full filename of the message log. " +
				"If not specified, logging is disabled.";

			string msg_ext =
				ArgDelimiter + ExtensionArg + "\n" +
				"The extension used when creating the final trigger file. " +
				"The default extension is \".dd\".";

			string msg_msg =
				ArgDelimiter + MsgArg + "\n" +
				"Enables error message dialogs. Recommended only for diagnostic purposes.";

			string msg_del =
				ArgDelimiter + DeleteArg + "\n" +
				"Enables the deletion of the original XML file after it has been processed.";

			string tdParams = "Command Line Parameter Help";

			string tbCopy = "XML2TXT Copyright 2006 by Example Labelworks, Inc.";

			msgText =
				tbSyntax + "\n\n\n" +
				tdParams + "\n\n" +
				msg_xml + "\n\n" +
				msg_fmtfldr + "\n\n" +
				msg_log + "\n\n" +
				msg_ext + "\n\n" +
				msg_msg + "\n\n" +
				msg_del + "\n\n\n" +
				tbCopy;

			MessageBox.Show(msgText, msgHeader, MessageBoxButtons.OK, MessageBoxIcon.Information);

		} // end ShowHelp()

		public static bool IsValid()
		{
			return mIsValid;
		}


    // BEGIN accessors for command line params

		public static string GetXMLFileName()
		{
			return mXmlFileName;
		}

		public static string GetFormatFolder()
		{
			return mFormatFolder;
		}

		public static string GetLogFileName()
		{
			return mLogFileName;
		}

		public static string GetExtension()
		{
			return mExtension;
		}

		public static bool GetShowHelp()
		{
			return mShowHelp;
		}

		public static bool GetShowDialogs()
		{
			return mShowDialogs;
		}

		public static bool GetDeleteXML()
		{
			return mDeleteXML;
		}

    // END accessors for command line params
	}	// end class CommandLineParams

}	// end namespace XML2TXT
