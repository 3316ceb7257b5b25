using System;
using System.IO;

namespace Logging
{
	#region log file
	public class LogFile
	{
		#region enum
		public enum Severity
		{
			Information = 0,
			Warning = 1,
			Error = 2
		}
		#endregion

		#region data
		public string m_sPathName;
		public string m_sDelimiter;
		public bool m_bLoggingEnabled;

		private static readonly String[] severityLevels = new String[] { "Info", "Warning", "Error" };

		/// <summary>
		/// One shared instance, created by whichever static method runs first.
		/// </summary>
		private static LogFile m_logFile = null;
		#endregion

		#region constructor
		/// <summary>
		/// Logging starts off, so WriteEntry writes nothing until EnableLogging(true) is called.
		/// </summary>
		private LogFile()
		{
			m_bLoggingEnabled = false;
			m_sDelimiter = "\t";
			m_sPathName = AppDomain.CurrentDomain.BaseDirectory + "\\log.txt";
		}
		#endregion

		#region public_methods
		/// <summary>
		/// Set the path to the log file.
		/// </summary>
		public static void SetPath(string sPath)
		{
			if (m_logFile == null)
			{
				m_logFile = new LogFile();
			}

			// Takes effect on the next entry, because the file is opened anew for each write.
			m_logFile.m_sPathName = sPath;
		}

		/// <summary>
		/// Get the path to the log file.
		/// </summary>
		/// <returns>string</returns>
		public static string GetPath()
		{
			if (m_logFile == null)
			{
				m_logFile = new LogFile();
			}

			return m_logFile.m_sPathName;
		}

		/// <summary>
		/// Enables or disables logging.
		/// </summary>
		public static void EnableLogging(bool bEnable)
		{
			if (m_logFile == null)
			{
				m_logFile = new LogFile();
			}

			m_logFile.m_bLoggingEnabled = bEnable;
		}

		/// <summary>
		/// Write a log entry.
		/// </summary>
		public static void WriteEntry(Severity severity, string sMsg)
		{
			if (m_logFile == null)
			{
				m_logFile = new LogFile();
			}

			m_logFile.DoWriteEntry(severity, sMsg);
		}

		/// <summary>
		/// Write a log entry; an example entry looks like:
		/// Date       Time          Severity   Message
		/// 1/20/2004  10:26:11 PM   Info       Started conversion
		/// </summary>
		/// <param name="severity">Information, Warning or Error.</param>
		/// <param name="sMsg">Log message.</param>
		public void DoWriteEntry(Severity severity, String sMsg)
		{
			if (m_bLoggingEnabled)
			{
				// Keeps each entry on one line. Replacing "\n\n" first yields one space instead of
				// two.
				sMsg = sMsg.Replace("\n\n", " ");
				sMsg = sMsg.Replace("\n", " ");

				string m = DateTime.Now.Month.ToString();
				string d = DateTime.Now.Day.ToString();
				string y = DateTime.Now.Year.ToString();
				// Month/day/year without zero padding, such as 1/20/2004, whatever the culture.
				// The time below follows the current culture.
				string sDate = m + "/" + d + "/" + y;

				string sTime = DateTime.Now.ToLongTimeString();
				// The index comes from the enum value, so each Severity needs a matching string in
				// severityLevels.
				string sWhole = sDate + m_sDelimiter + sTime + m_sDelimiter + severityLevels[(int)severity]
					+ m_sDelimiter + sMsg;

				// append to text file
				StreamWriter sw = new StreamWriter(m_sPathName, true);
				sw.WriteLine(sWhole);
				sw.Flush();
				sw.Close();
			}
		}
		#endregion
	}
	#endregion
}
