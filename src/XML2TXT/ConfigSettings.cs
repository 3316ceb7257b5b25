/*
 * Loads XML2TXT.config from the application's base directory into one static instance, created on
 * Init or on the first getter call. From it the class serves two things: the text of the first
 * CommanderScriptArgs element, and a format map of paired Name and File attributes taken from the
 * Format elements inside the first FormatMap. GetMappedFormatName uses that map to turn a label's
 * format name into a file name, and forces the extension to .btw when it is a label standard or
 * missing.
 */
using System;
using System.Collections;
using System.Xml;
using System.IO;
using LibCommon;

namespace XML2TXT
{
	internal class ConfigSettings
	{
		public static readonly string m_ConfigFile = "XML2TXT.config";
		public ArrayList m_longNames;
		public ArrayList m_fileNames;
		public string m_sAdditionalCmdrScriptArgs;

		// Singleton instance
		private static ConfigSettings m_ConfigSettings;

		private ConfigSettings()
		{
			m_sAdditionalCmdrScriptArgs = "";

			ReadConfigFile();
		}

		private void ReadConfigFile()
		{
			XmlTextReader reader = null;

			try
			{
				string sConfigFile =
					AppDomain.CurrentDomain.BaseDirectory + m_ConfigFile;

				if (!File.Exists(sConfigFile))
					throw new SException(
						"The file \"" + sConfigFile + "\" could not be found.\n\n" +
						"This configuration file is necessary for the operation of " +
						"XML2TXT.");

				// Later FormatMap and CommanderScriptArgs elements are ignored, and Format
				// elements count only between the first FormatMap's start and end.
				bool bHasReadFormatMap = false, bInDefaultFmt = false, bReadCmdrScriptArgs = false;
				m_longNames = new ArrayList();
				m_fileNames = new ArrayList();
				m_sAdditionalCmdrScriptArgs = "";

				reader = new XmlTextReader(sConfigFile);

				// Prevent possible DTD processing vulnerabilities:
				reader.XmlResolver = null;

				while (reader.Read())
				{
					switch (reader.NodeType)
					{
						case XmlNodeType.Element:
							switch (reader.Name)
							{
								case "FormatMap":
									if (bHasReadFormatMap)
										break;
									bHasReadFormatMap = bInDefaultFmt = true;
									break;

								case "Format":
									if (!bInDefaultFmt)
										break;
									// Both lists grow together, so the same index pairs a name
									// with its file; a missing attribute is added as null.
									m_longNames.Add(reader.GetAttribute("Name"));
									m_fileNames.Add(reader.GetAttribute("File"));
									break;

								case "CommanderScriptArgs":
									if (bReadCmdrScriptArgs)
										break;
									bReadCmdrScriptArgs = true;
									// Moves onto the child node and keeps only plain text found
									// directly inside, e.g.
									// <CommanderScriptArgs>/X</CommanderScriptArgs> yields "/X".
									reader.Read();
									if (reader.NodeType == XmlNodeType.Text)
									{
										m_sAdditionalCmdrScriptArgs = reader.Value;
									}
									break;
							}
							break;

						case XmlNodeType.EndElement:
							if (reader.Name == "FormatMap")
								bInDefaultFmt = false;
							break;
					}
				}
			}
			catch (LibCommon.SException se)
			{
				throw se;
			}
			catch (XmlException xe)
			{
				throw new SException("Problem reading XML in config file \"" +
					m_ConfigFile + "\":\n\n" + xe.Message);
			}
			catch
			{
				throw new SException("Could not read from the config file \"" +
					m_ConfigFile + "\":\n\n");
			}
			finally
			{
				// Runs on every path, including when an exception is rethrown, so the file is
				// always closed.
				if (reader != null)
				{
					reader.Close();
				}
			}
		}	// end ReadConfigFile

		public static void Init()
		{
			m_ConfigSettings = new ConfigSettings();
			// An empty map only logs a warning; format names then pass through unmapped.
			if (m_ConfigSettings.m_fileNames.Count == 0)
			{
				Logging.LogFile.WriteEntry(Logging.LogFile.Severity.Warning,
					"No format map is specified in \"" + m_ConfigFile + "\".");
			}

			if (m_ConfigSettings.m_fileNames.Count != m_ConfigSettings.m_longNames.Count)
			{
				throw new SException("Unknown error processing format map in \"" +
					m_ConfigFile + "\".");
			}
		}

		public static string GetCommanderScriptArgs()
		{
			if (m_ConfigSettings == null)
			{
				Init();
			}

			return m_ConfigSettings.m_sAdditionalCmdrScriptArgs;
		}

		public static string GetMappedFormatName(string fmtName)
		{
			if (m_ConfigSettings == null)
			{
				Init();
			}

			string fn = fmtName;

			try
			{
				// Check if the specified format name is in the format map
				if (m_ConfigSettings.m_fileNames.Count > 0 && 
					m_ConfigSettings.m_longNames.Count > 0)
				{
					string lfmtName = fmtName.ToLower();

					for (int i = 0; i < m_ConfigSettings.m_longNames.Count; i++)
					{
						// The lowercased input is compared exactly with the stored names, so only
						// entries whose Name is lowercase in the file can match, and the first
						// match wins.
						if (m_ConfigSettings.m_longNames[i].ToString() == lfmtName)
						{
							fn = m_ConfigSettings.m_fileNames[i].ToString();
							break;
						}
					}
				}

				// Automatically change the extension to ".btw" if it is set to a
				// label standard or if no extension is given.
				string ext = Path.GetExtension(fn);
				string lext = ext.ToLower();
				// For example "Shipping.LAB" and "Shipping" both become "Shipping.btw", while
				// "Shipping.txt" is kept as it is.
				if (lext == ".lab" || lext == ".lbl" ||
					lext == ".lwl" || lext == ".zpl" || ext == String.Empty)
				{
					fn = Path.ChangeExtension(fn, ".btw");
				}
			}
			catch (System.Exception e)
			{
				// A failure is logged rather than thrown, and the name as mapped so far is
				// returned.
				Logging.LogFile.WriteEntry(Logging.LogFile.Severity.Warning,
					"Problem while mapping format name \"fmtName\" to a file name. " + 
					"Details: " + e.Message);
			}

			return fn;
		}
	}	// end class ConfigSettings
}	// end namespace XML2TXT
