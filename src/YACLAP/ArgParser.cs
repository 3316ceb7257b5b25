using System;
using System.Collections;
using System.IO;

namespace YACLAP
{
	/// <summary>
	/// Class that represents a collection of a key/value argument pairs and provides
	/// access to them via string and integer indexers.
	/// </summary>
	public class ArgParser : System.IDisposable
	{
		private const string FILE_SPECIFIER = "@";
		/// <summary>
		/// Instantiates an ArgParser object.
		/// </summary>
		/// <param name="args">An array of command line arguments.</param>
		/// <remarks>
		/// Values are assumed to be in the form of argName:value with arguments
		/// specified as /ArgName. The name/value pairs are accessed via the indexer.
		/// </remarks>
		public ArgParser(string[] args) : this(args, '/', ':')
		{
		}

		VVPairs _pairs = new VVPairs();

		/// <summary>
		/// Instantiates an ArgParser object.
		/// </summary>
		/// <param name="args">An array of command line arguments.</param>
		/// <param name="argDelimiter">The delimiter character that precedes the argument name.</param>
		/// <param name="valueDelimiter">The delimiter character that separates the value from the argument name.</param>
		/// <remarks>
		/// The name/value pairs are accessed via the indexer.
		/// </remarks>
		public ArgParser(string[] args, char argDelimiter, char valueDelimiter)
		{
			// Collects "/name=value" tokens and @file indirections in order, then splits each at
			// the first value delimiter. A later duplicate overwrites the earlier one.
			if (args.Length > 0) {
				System.Collections.ArrayList parameters = new System.Collections.ArrayList();

				foreach (string arg in args) {
					if (arg.IndexOf(FILE_SPECIFIER) == 0) {
						// parse file only if it exists and the user specified a file via @<filename>
						string fileName = arg.Substring(1);
						// A nonexistent @file is skipped without error.
						if (System.IO.File.Exists(fileName)) {
							ParseFile(fileName, argDelimiter, parameters);
						}
					}
					else if (arg.Trim().IndexOf(argDelimiter.ToString()) == 0) {
						// Leading spaces are dropped before the delimiter is cut off.
						parameters.Add(arg.TrimStart().Substring(1));
					}
				}
	
				// Parse all parameters and add to the collection
				foreach (string param in parameters) {					
					if (param.Length > 0)	{
						int delimiterAt = param.IndexOf(valueDelimiter.ToString());
				
						string variable = string.Empty;
						string value = string.Empty;
		
						// Only the name is lowercased. A delimiter at position 0 keeps the whole
						// text as the name, as does a token with no delimiter.
						if (delimiterAt > 0) {
							variable = param.Substring(0, delimiterAt).ToLower();
			
							if (delimiterAt + 1 < param.Length)	{
								value = param.Substring(delimiterAt + 1);
							}
						}	// if (delimiterAt > 0) {
						else {
							variable = param.ToLower();
						}	// if (delimiterAt > 0) {... } else {
		
						// Add to collection
						_pairs.Add(variable, value);
					}
				}	// foreach (string param in parameters) {
			}	// if (args.Length > 0) {
		} // public ArgParser()


		/// <summary>
		/// Indicates whether the specified argument/variable exists.
		/// </summary>
		/// <param name="variable">The name of the variable to check</param>
		/// <returns>True if the variable exists</returns>
		public bool Exists(string variable)	{
			// Exact, case-sensitive comparison against the lowercased stored names.
			foreach(VVPair pair in this._pairs) {
				if(pair.Variable == variable) {
					return true;
				}	
			}
			return false;
		} // public bool Exists(string variable)


		/// <summary>
		/// Parses the file for command line parameters
		/// </summary>
		/// <param name="fileName">The file to parse</param>
		/// <param name="argDelimiter">The character delimitng the arguments in the file</param>
		/// <param name="parameters">the resulting ArrayList with all parsed commands</param>
		/// <remarks>Arguments can be stored in a file and then used by ArgParser
		/// by using the notation:
		/// <code>
		/// YourAppName.exe @CommandLineArgs.txt
		/// </code>
		/// <para>From within code it would look like this:</para>
		/// <code>
		/// string[] commandArgs = { @"@" + this.argsFile };
		/// ArgParser arguments = new ArgParser(commandArgs);
		/// </code>
		///	<para>Moreover, you can split the command line in more then one file:</para>
		///	<code>
		///	YourAppName.exe @Parameters1.txt @Parameters2.txt @Parameters3.txt
		/// </code>
		/// When running the above code, ArgParser will first parse all the command line parameters of
		/// Parameters1.txt, than it will do the same with Parameters2.txt and Parameters3.txt, with
		/// the file parameters having the same prioritization as the direct command line parameters
		/// (whereever it occurs a value is changed).
		/// </remarks>
		private void ParseFile(string fileName, char argDelimiter, System.Collections.ArrayList parameters)	{
			// One argument per line. Lines are trimmed, which also strips \r, and only lines
			// starting with the delimiter are kept.
			StreamReader file = new StreamReader(fileName);
			string[] lines = file.ReadToEnd().Split('\n');
			file.Close();

			string line;

			foreach (string curLine in lines) {
				line = curLine.Trim();
				if (line.IndexOf(argDelimiter.ToString()) == 0) {
					parameters.Add(line.Substring(1));
				}
			}
		} // private void ParseFile(string fileName, char argDelimiter, System.Collections.ArrayList parameters)	{

		/// <summary>
		/// Allows the parser to look up argument values by name.
		/// </summary>
		public VVPair this[string variable] {
			get {
				return this._pairs[variable];
			}
		}

		/// <summary>
		/// Allows the parser to look up argument values by position.
		/// </summary>
		public VVPair this[int index] {
			get {
				return this._pairs[index];
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			this._pairs.Dispose();
			this._pairs = null;
		}

		#endregion
	}
}
