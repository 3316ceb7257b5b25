/*
 * Holds shared string constants for the utility name, a permissions hint and a trigger-file
 * placeholder, plus an exception type that carries only a message.
 */
using System;

namespace LibCommon
{
	public class Constants
	{
		public static readonly string UtilityName = "XML2TXT";
		public static readonly string SecurityTip = "Please review your account permissions. If you are running from a network location, please review your .NET configuration.";
		public static readonly string TriggerFileName = "<Trigger File Name>";
	}

	class SException : System.Exception
	{
		public SException(string message) : base(message) { }
		public SException() { }
	}
}
