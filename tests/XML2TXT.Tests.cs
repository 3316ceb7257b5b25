/*
 * Checks the label-to-trigger-file converter by calling its private static entry points through
 * reflection and asserting on the log, trigger and argument files they write. Each test works in a
 * fresh folder under the temp path. CommandLineParams, ConfigSettings and the log keep static
 * state between calls, so a test that sets a flag clears it and a test that swaps the config
 * restores it. The static constructor runs once, before any test reads the base directory that the
 * config path is built from.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using Xunit;

// CommandLineParams, ConfigSettings and LogFile keep static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XML2TXT.Tests
{
	/// <summary>
	/// One test a job, then the rules and error paths they rest on.
	/// </summary>
	public class XML2TXTTests
	{
		/// <summary>
		/// Under Mono the test domain's base directory lacks the trailing separator that
		/// ConfigSettings expects, as the program's own domain has it.
		/// </summary>
		static XML2TXTTests()
		{
			// A static constructor runs once, before the first test of this class, so the
			// separator is appended only once per run.
			AppDomainSetup setup = (AppDomainSetup)typeof(AppDomain).GetProperty("SetupInformationNoCopy",
				BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AppDomain.CurrentDomain);
			setup.ApplicationBase += "/";
		}

		/// <summary>
		/// Runs a private static method of XML2TXT by name with the given arguments.
		/// </summary>
		private static object Call(string method, params object[] args)
		{
			try
			{
				return typeof(XML2TXT).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static)
					.Invoke(null, args);
			}
			catch (TargetInvocationException e)
			{
				// Rethrowing the inner exception lets Assert.Throws see the SException raised
				// inside the method instead of the reflection wrapper.
				throw e.InnerException;
			}
		}

		/// <summary>
		/// Parse never clears these flags, and Main shows a message box while they are set.
		/// </summary>
		private static void ResetFlag(string field)
		{
			// GetField returns null for a wrong name, so a typo here surfaces as a
			// NullReferenceException.
			typeof(CommandLineParams).GetField(field, BindingFlags.NonPublic | BindingFlags.Static)
				.SetValue(null, false);
		}

		private static string NewFolder()
		{
			// The "N" format gives 32 hex digits with no dashes, so each call gets its own folder
			// and tests cannot see each other's files.
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		private static void WriteConfig(string text)
		{
			// The path is a plain concatenation, which is why the base directory needs its
			// trailing separator.
			File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + ConfigSettings.m_ConfigFile, text);
		}

		private static string LastLine(string file)
		{
			string[] lines = File.ReadAllLines(file);
			// An empty file would give index -1 and an IndexOutOfRangeException.
			return lines[lines.Length - 1];
		}

		[Fact]
		public void LicenceIsRefusedWithoutTheRegistryRecord()
		{
			Assert.False(new BTLicenseChecker().IsValid());
		}

		[Fact]
		public void HelpAndDialogsFlagsAreParsed()
		{
			CommandLineParams.Parse(new string[] { "/?" });
			Assert.True(CommandLineParams.GetShowHelp());
			ResetFlag("mShowHelp");

			// Mixed case still sets the flag, so switch names are matched without regard to case.
			CommandLineParams.Parse(new string[] { "/hELP" });
			Assert.True(CommandLineParams.GetShowHelp());
			ResetFlag("mShowHelp");

			CommandLineParams.Parse(new string[] { "/Dialogs" });
			Assert.True(CommandLineParams.GetShowDialogs());
			ResetFlag("mShowDialogs");
		}

		[Fact]
		public void MainReadsTheConfigAndLogsAMissingXmlArgument()
		{
			string log = Path.Combine(NewFolder(), "x.log");

			// The cast keeps the array as Main's single argument instead of spreading it over the
			// params array.
			Call("Main", (object)new string[] { "/FormatFolder=f", "/Log=" + log });

			// The expected line has four tab-separated fields: a date, a non-empty field, the
			// level and the message.
			Assert.Matches("^\\d{1,2}/\\d{1,2}/\\d{4}\t[^\t]+\tError\tThe \"/XML\" command line " +
				"argument was not specified\\. For command line help, run \"XML2TXT\\.exe /\\?\"\\.$",
				LastLine(log));
		}

		[Fact]
		public void DeleteStopsAtTheLicenceCheck()
		{
			string folder = NewFolder();
			string xml = Path.Combine(folder, "labels.xml");
			string log = Path.Combine(folder, "x.log");
			File.WriteAllText(xml, "<labels><label /></labels>");

			Call("Main", (object)new string[] { "/XML=" + xml, "/FormatFolder=f", "/Log=" + log, "/Delete" });
			ResetFlag("mDeleteXML");

			// After the licence error, the XML must still exist and the folder must hold only the
			// XML and the log, so no trigger file was written.
			Assert.EndsWith("\tError\tInsufficient BarTender license found.", LastLine(log));
			Assert.True(File.Exists(xml));
			Assert.Equal(2, Directory.GetFiles(folder).Length);
		}

		[Fact]
		public void ArgumentsAreReadFromAFile()
		{
			string args = Path.Combine(NewFolder(), "args.txt");
			// Mixed CRLF and LF line endings are both accepted, and the extension comes back with
			// a leading dot.
			File.WriteAllText(args, "/XML=labels.xml\r\n/Extension=txt\n");

			CommandLineParams.Parse(new string[] { "@" + args });

			Assert.Equal("labels.xml", CommandLineParams.GetXMLFileName());
			Assert.Equal(".txt", CommandLineParams.GetExtension());
		}

		[Fact]
		public void EachLabelBecomesATriggerFile()
		{
			string folder = NewFolder();
			string xml = Path.Combine(folder, "labels.xml");
			File.WriteAllText(xml, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
				"<!DOCTYPE labels SYSTEM \"label.dtd\">\n" +
				"<labels _FORMAT=\"Shipping\" _QUANTITY=\"2\" _PRINTERNAME=\"Zebra\" _JOBNAME=\"Job1\">\n" +
				"<label>\n<variable name=\"Name\">Widget</variable>\n<variable name=\"Desc\"></variable>\n</label>\n" +
				"<label _FORMAT=\"Other.lbl\" _QUANTITY=\"0\" _PRINTERNAME=\"Default\">\n" +
				"<variable name=\"Name\">Gadget</variable>\n</label>\n</labels>\n");
			// The empty .1.txt exists beforehand, and the assertions below expect the two labels
			// at .2.txt and .3.txt.
			File.WriteAllText(xml + ".1.txt", "");

			string shipped = File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + ConfigSettings.m_ConfigFile);
			try
			{
				// Init keeps the map in static state, so the shipped config can be put back in
				// finally before parsing runs.
				WriteConfig("<?xml version=\"1.0\"?>\n<XML2TXT><FormatMap>" +
					"<Format Name=\"shipping\" File=\"Ship.lab\" /></FormatMap>" +
					"<CommanderScriptArgs>/P</CommanderScriptArgs></XML2TXT>");
				ConfigSettings.Init();
			}
			finally
			{
				WriteConfig(shipped);
			}

			CommandLineParams.Parse(new string[] { "/FormatFolder=" + folder, "/Extension=txt" });
			Call("ProcessXMLFile", xml, CommandLineParams.GetFormatFolder());

			// Expected output shows "Shipping" matching the "shipping" entry and becoming Ship.btw
			// in the format folder. Printer, quantity and job come from the labels element,
			// variable names are lowercased for the header and the configured /P ends the line.
			Assert.Equal(new string[] {
				"%BTW% /AF=\"" + folder + "\\Ship.btw\" /PRN=\"Zebra\" /PrintJobName=\"Job1\" " +
					"/D=\"<Trigger File Name>\" /C=2 /DbTextHeader=3 /R=3 /P",
				"%END%", "\"name\", \"desc\"", "\"Widget\", \"\"" }, File.ReadAllLines(xml + ".2.txt"));
			// The label's own format, quantity 0 and "Default" printer apply: Other.lbl becomes
			// Other.btw, no /PRN is written, and the job name is still inherited.
			Assert.Equal(new string[] {
				"%BTW% /AF=\"" + folder + "\\Other.btw\" /PrintJobName=\"Job1\" " +
					"/D=\"<Trigger File Name>\" /C=0 /DbTextHeader=3 /R=3 /P",
				"%END%", "\"name\"", "\"Gadget\"" }, File.ReadAllLines(xml + ".3.txt"));

			// No XML declaration, a self-closing variable and a quote in a value.
			string plain = Path.Combine(folder, "plain.xml");
			File.WriteAllText(plain, "<labels _QUANTITY=\"4\"><label><variable name=\"A\" />" +
				"<variable name=\"B\">say \"hi\"</variable></label></labels>");
			Call("ProcessXMLFile", plain, "");

			// With an empty format folder and no format, /AF and /PRN are left out, the
			// self-closing variable gives "" and inner quotes are doubled.
			Assert.Equal(new string[] { "%BTW% /D=\"<Trigger File Name>\" /C=4 /DbTextHeader=3 /R=3 /P",
				"%END%", "\"a\", \"b\"", "\"\", \"say \"\"hi\"\"\"" }, File.ReadAllLines(plain + ".1.txt"));
		}

		[Fact]
		public void MappedFormatNamesGetTheBtwExtension()
		{
			ConfigSettings.Init();

			// A name that already ends in .btw is unchanged, and a bare name gets the extension.
			Assert.Equal("a.btw", ConfigSettings.GetMappedFormatName("a.btw"));
			Assert.Equal("a.btw", ConfigSettings.GetMappedFormatName("a"));
		}

		[Fact]
		public void NonNumericQuantityFallsBackToTheLabelsDefault()
		{
			XmlTextReader reader = new XmlTextReader(new StringReader(
				"<labels _QUANTITY=\"5\"><label _QUANTITY=\"many\" /></labels>"));
			LabelAttributes attributes = new LabelAttributes();
			reader.Read();
			attributes.SetDefaultValues(reader);
			reader.Read();
			attributes.SetCurrentValues(reader);

			// "many" cannot be read as a number, so the copies fall back to the 5 set on labels.
			Assert.Equal(5, attributes.GetCurrentCopies());
		}

		[Fact]
		public void MissingOrBrokenXmlGivesAnSException()
		{
			string xml = Path.Combine(NewFolder(), "labels.xml");

			Exception missing = Assert.Throws<LibCommon.SException>(() => Call("ProcessXMLFile", xml, ""));
			Assert.Equal("The specified XML file \"" + xml + "\" does not exist.", missing.Message);

			// The label element is never closed, so reading fails and is reported with the file
			// name.
			File.WriteAllText(xml, "<?xml version=\"1.0\"?>\n<labels><label></labels>");
			Exception broken = Assert.Throws<LibCommon.SException>(() => Call("ProcessXMLFile", xml, ""));
			Assert.StartsWith("Problem reading XML in file \"" + xml + "\":\n\n", broken.Message);
		}

		[Fact]
		public void TheLastDuplicateArgumentWins()
		{
			// Names match without regard to case, and the later /xml replaces the earlier value.
			YACLAP.ArgParser parser = new YACLAP.ArgParser(new string[] { "/XML=a", "/xml=b" }, '/', '=');

			Assert.Equal("b", parser["xml"].Value);
			Assert.True(new YACLAP.ArgParser(new string[] { "/Dialogs" }, '/', '=').Exists("dialogs"));
		}
	}
}
