using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Windows.Forms;
using LibCommon;

namespace XML2TXT
{
	/// <summary>
	/// Entry point: parses arguments, sets up logging and config, checks the licence, and writes
	/// one trigger file per label element.
	/// </summary>
	class XML2TXT
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			try
			{
        CommandLineParams.Parse(args);

				// If somebody does XML2TXT /? or XML2TXT /help, then
				// bring up some help text and bail out.
				if (CommandLineParams.GetShowHelp())
				{
					CommandLineParams.ShowHelp();
					return;
				}

				// Initialize logging if specified
				string sLogFile = CommandLineParams.GetLogFileName();
				// Logging is enabled before config and validation, so their failures can be
				// logged.
				if (sLogFile != "")
				{
					Logging.LogFile.SetPath(sLogFile);
					Logging.LogFile.EnableLogging(true);
				}

				ConfigSettings.Init();

				// Validate and exit if input is invalid
				CommandLineParams.Validate();
				if (!CommandLineParams.IsValid())
				{
					// This is reported by the main exception handler.
					throw new LibCommon.SException("Invalid command line syntax. " +
						CommandLineParams.HelpTip);
				}

				BTLicenseChecker licChecker = new BTLicenseChecker();
				if (!licChecker.IsValid())
				{
					throw new LibCommon.SException(
						"Insufficient BarTender license found.");
				}

				ProcessXMLFile(
					CommandLineParams.GetXMLFileName(),
					CommandLineParams.GetFormatFolder());

				// The /Delete flag was specified; delete the XML file now
				if (CommandLineParams.GetDeleteXML())
				{
					string sXmlFileName = CommandLineParams.GetXMLFileName();

					try
					{
						System.IO.File.Delete(sXmlFileName);
					}
					catch (System.Security.SecurityException)
					{
						throw new LibCommon.SException(
							LibCommon.Constants.UtilityName +
							" does not have permission to delete the XML file \"" +
							sXmlFileName + "\". " + LibCommon.Constants.SecurityTip);
					}
					catch
					{
						throw new LibCommon.SException(
							LibCommon.Constants.UtilityName +
							" could not delete the XML file \"" +
							sXmlFileName + "\". ");
					}
				}

				return;
			}
			catch (Exception e)
			{
				string sPermMsg = "";
				string sExceptMsg;
				// Exact type test, so subclasses of SException count as unknown errors.
				if (e.GetType() == typeof(LibCommon.SException))
				{
					sExceptMsg = e.Message;
    			}
          else 
          {
					  // Check if this exception is thrown by the operating system,
					  // in which case the command line was probably mistyped or
					  // something.  In that case, we want to raise the exception to
					  // the operating system so .NET can handle it - e.g., raising
					  // an appropriate "command line syntax error" message.
					  OperatingSystem osInfo = Environment.OSVersion;
					  // On major version 6 and later, unexpected exceptions are rethrown to the
					  // runtime and are neither logged nor shown.
					  if (osInfo.Version.Major >= 6)
					  {
						  throw;
					  }

					  sExceptMsg = "An unknown error has occurred. Exception message: " + 
						  e.Message;
				  }

				try
				{
					Logging.LogFile.WriteEntry(Logging.LogFile.Severity.Error, sExceptMsg);
				}
				catch (System.Security.SecurityException)
				{
					sPermMsg = LibCommon.Constants.UtilityName +
						" does not have permission" +
						" to log to the file \"" + Logging.LogFile.GetPath() + "\".\n\n" +
						LibCommon.Constants.SecurityTip;
				}
				catch (Exception e2)
				{
					sPermMsg = LibCommon.Constants.UtilityName +
						" could not write to the log file \"" + Logging.LogFile.GetPath() +
						"\". Reason for failure:\n\n" + e2.Message;
				}
				finally
				{
					// Dialogs appear only with /Dialogs. Otherwise the error only goes to the log,
					// if one is set.
					if (CommandLineParams.GetShowDialogs())
					{
						if (sPermMsg != "")
						{
							// If there is a message about permissions
							MessageBox.Show(sPermMsg, LibCommon.Constants.UtilityName,
								MessageBoxButtons.OK, MessageBoxIcon.Error);
						}

						MessageBox.Show(sExceptMsg, LibCommon.Constants.UtilityName,
							MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
				}
			}

		}	// end Main()

		/// <summary>
		/// Picks the first free name of the form input.N.ext, starting at N=1. For example, with
		/// a.xml.1.dd already present, the result is a.xml.2.dd.
		/// </summary>
		private static string GetTextFileName(string xmlFileName)
		{
			int i = 1;
			while (System.IO.File.Exists(
				xmlFileName + "." + i + CommandLineParams.GetExtension()) && i < Int32.MaxValue)
			{
				i++;
			}

			return xmlFileName + "." + i + CommandLineParams.GetExtension();
		}

		private static void ProcessXMLFile(string xmlFileName, string formatFolder)
		{
			string fieldNames = "";
			string fieldValues = "";
			bool bInVariableElement = false;
			bool bHasValue = false;

			LabelAttributes labelAttributes = new LabelAttributes();

			if (!File.Exists(xmlFileName))
			{
				throw new SException("The specified XML file \"" + xmlFileName +
					"\" does not exist.");
			}

			try
			{
				XmlTextReader reader = null;

				try
				{
					try
					{
						reader = new XmlTextReader(xmlFileName);
						// Prevent possible DTD processing vulnerabilities:
						reader.XmlResolver = null;
						// The first node is read here, which opens the file, and handled by the loop.
						reader.Read();
					}
					catch
					{
						throw new LibCommon.SException("Could not read from the XML file \"" +
							xmlFileName + "\".");
					}

					do
					{
						switch (reader.NodeType)
						{
							case XmlNodeType.Element:
								// Reset on every element, so text counts as a value only while
								// directly inside a variable element.
								bInVariableElement = (reader.Name == "variable");

								switch(reader.Name)
								{
									case "labels":
										labelAttributes.SetDefaultValues(reader);
										break;

									case "label":
										labelAttributes.SetCurrentValues(reader);
										fieldNames = "";
										fieldValues = "";

										break;

									// Starting a variable appends its quoted name, separated by ",
									// ", to the header line.
									case "variable":
										bHasValue = false;
										if (fieldNames.Length > 0)
										{
											fieldNames = fieldNames + ", ";
										}
										fieldNames = fieldNames + "\"" +
											reader.GetAttribute("name") + "\"";
										// A self-closing variable has no end element, so its empty
										// value is added here.
										if (reader.IsEmptyElement)
										{
											if (fieldValues.Length > 0)
											{
												fieldValues = fieldValues + ", ";
											}
											fieldValues = fieldValues + "\"\"";
											bInVariableElement = false;
										}
										break;
								}
						
								break;


							case XmlNodeType.Text:
								// A quote in a value is doubled, as the quoted fields need.
								if (bInVariableElement)
								{
									bHasValue = true;
									if (fieldValues.Length > 0)
									{
										fieldValues = fieldValues + ", ";
									}
									fieldValues = fieldValues + "\"" +
										reader.Value.Replace("\"", "\"\"") + "\"";
								}
								break;

							case XmlNodeType.EndElement:
								// An empty variable still adds "" to the values, keeping names and
								// values aligned by position.
								if (bInVariableElement && !bHasValue)
								{
									if (fieldValues.Length > 0)
									{
										fieldValues = fieldValues + ", ";
									}
									fieldValues = fieldValues + "\"\"";
								}

								bInVariableElement = false;

								// A closing label writes its trigger file. Names and values are
								// reset at the next label start, so variables outside a label
								// carry into the next one.
								if (reader.Name == "label")
								{
									// Got a complete label record, process into file
									// Write trigger file name and header keys to the header section

									string sTriggerLine;

									string sFormat = labelAttributes.GetCurrentFormatName();

									string sPrinterName = labelAttributes.GetCurrentPrinterName();

									string sJobName = labelAttributes.GetCurrentJobName();

									string sTextFileName = GetTextFileName(xmlFileName);

									Int64 nCopies = labelAttributes.GetCurrentCopies();

									sTriggerLine = "%BTW%";
									if (sFormat.Length > 0)
									{
										// The mapped name and folder are joined with a backslash.
										// Only a non-empty format gets /AF.
										sFormat = ConfigSettings.GetMappedFormatName(sFormat);

										// Prefix the format folder if one was specified
										if(formatFolder != "")
										{
											sFormat = formatFolder + "\\" + sFormat;
										}

										sTriggerLine = sTriggerLine +
											" /AF=\"" + sFormat + "\"";
									}

									if (sPrinterName.Length > 0)
										sTriggerLine = sTriggerLine + " /PRN=\"" + sPrinterName + "\"";

									if (sJobName.Length > 0)
										sTriggerLine = sTriggerLine + " /PrintJobName=\"" + sJobName + "\"";

									sTriggerLine = sTriggerLine +
										" /D=\"" + Constants.TriggerFileName + "\"";
									if (nCopies > -1)
										sTriggerLine = sTriggerLine + " /C=" + nCopies;

									// The extra script arguments from the config go after the
									// fixed switches.
									sTriggerLine += " /DbTextHeader=3 /R=3";
                  //Handle additional commander script args
                  string sCmdrScriptArgs = ConfigSettings.GetCommanderScriptArgs();
                  if (sCmdrScriptArgs.Length > 0) {
                    sTriggerLine += " ";
                    sTriggerLine += sCmdrScriptArgs;
                  }

									// Write to trigger file.
									StreamWriter wtr;
									try
									{
										wtr = new StreamWriter(sTextFileName, false,
											Encoding.UTF8);
									}
									catch (System.Security.SecurityException)
									{
										throw new LibCommon.SException(
											LibCommon.Constants.UtilityName +
											" does not have permission to open the file \"" +
											sTextFileName + "\" for writing.\n\n" + Constants.SecurityTip);
									}
									catch
									{
										throw new LibCommon.SException(
											"Could not open \"" + sTextFileName +
											"\" for writing.");
									}

									try
									{
										wtr.WriteLine(sTriggerLine);
										wtr.WriteLine("%END%");
										// Only the field-name line is lowercased; values keep
										// their case.
										wtr.WriteLine(fieldNames.ToLower());
										wtr.WriteLine(fieldValues);
									}
									catch (System.Security.SecurityException)
									{
										throw new LibCommon.SException(
											LibCommon.Constants.UtilityName +
											" does not have permission to write to the trigger file \"" +
											sTextFileName + "\".\n\n" + LibCommon.Constants.SecurityTip);
									}
									catch
									{
										throw new LibCommon.SException(
											"Could not write to trigger file \"" +
											sTextFileName + "\".");
									}
									finally
									{
										if (wtr != null)
										{
											wtr.Close();
										}
									}

									Logging.LogFile.WriteEntry(Logging.LogFile.Severity.Information,
										"Generated \"" + sTextFileName + "\".");
								}


								break;

							case XmlNodeType.Attribute:
								break;


						}	// end switch (reader.NodeType)
					} while (reader.Read());
				}
				catch (XmlException xe)
				{
					throw new LibCommon.SException(
						"Problem reading XML in file \"" + xmlFileName + "\":\n\n" +
            xe.Message);
				}
				catch (Exception e)
				{
					// Rethrows everything else to the outer handler, which passes SExceptions
					// through and wraps the rest.
					throw e;
				}
				finally
				{
					if (reader != null)
					{
						reader.Close();
					}
				}
			}
			catch (SException se)
			{
				throw se;
			}
			catch (System.Exception e)
			{
				throw new LibCommon.SException("Could not generate a trigger file from \"" +
					xmlFileName + "\".\n\nException information: " + e.Message);
			}
		}	// end ProcessXMLFile()
	}	// end class XML2TXT
}
