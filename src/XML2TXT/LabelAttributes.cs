/*
 * Resolves per-label print settings from the XML attributes _FORMAT, _PRINTERNAME, _JOBNAME and
 * _QUANTITY. SetDefaultValues stores the labels element's attributes and SetCurrentValues those of
 * each label element. The getters then prefer the label's own value and fall back to the default.
 * For the three names, a value of "default" in any case resolves to empty.
 */
using System;
using System.Xml;

namespace XML2TXT
{
	internal class LabelAttributes
	{
		private class LabelAttributesData
		{
			private string formatName;
			public void SetFormatName(string fn)
			{
				formatName = fn;
			}
			public string GetFormatName()
			{
				return formatName;
			}

			private string printerName;
			public void SetPrinterName(string pn)
			{
				printerName = pn;
			}
			public string GetPrinterName()
			{
				return printerName;
			}

			private string jobName;
			public void SetJobName(string jn)
			{
				jobName = jn;
			}
			public string GetJobName()
			{
				return jobName;
			}

			private long copies;
			public void SetCopies(long c)
			{
				copies = c;
			}
			public long GetCopies()
			{
				return copies;
			}

			public LabelAttributesData()
			{
				SetFormatName("");
				SetPrinterName("");
				SetJobName("");
				// A count of -1 marks the number of copies as not given.
				SetCopies(-1);
			}
		}	// end class LabelAttributesData

		private LabelAttributesData defaultValues;
		private LabelAttributesData currentValues;

		private static string GetAttributeFromReader(
			XmlTextReader reader, string attributeName)
		{
			string sVal = reader.GetAttribute(attributeName);
			// A missing attribute reads as empty, so the getters never see null.
			if (sVal != null)
				return sVal;
			return "";
		}

		/// <summary>
		/// All four fields are overwritten on each call, so a value set by a previous label never
		/// carries over to the next one.
		/// </summary>
		private void SetAttributes(XmlTextReader reader, LabelAttributesData lad)
		{
			lad.SetFormatName(GetAttributeFromReader(reader, "_FORMAT"));
			lad.SetPrinterName(GetAttributeFromReader(reader, "_PRINTERNAME"));
			lad.SetJobName(GetAttributeFromReader(reader, "_JOBNAME"));
			try
			{
				// An empty, non-numeric or out-of-range quantity becomes -1, so the getter falls
				// back to the default.
				lad.SetCopies(Convert.ToInt64(GetAttributeFromReader(reader, "_QUANTITY")));
			}
			catch
			{
				lad.SetCopies(-1);
			}
		}

		/// <summary>
		/// Sets the default values from XmlTextReader object that is positioned
		/// on the labels node.
		/// </summary>
		/// <param name="reader"></param>
        public void SetDefaultValues(XmlTextReader reader)
		{
			SetAttributes(reader, defaultValues);
		}

		/// <summary>
		/// Sets the current label values from XmlTextReader object that is
		/// positioned on the label node.
		/// </summary>
		/// <param name="reader"></param>
		public void SetCurrentValues(XmlTextReader reader)
		{
			SetAttributes(reader, currentValues);
		}


		public string GetCurrentFormatName()
		{
			string fmtName = (currentValues.GetFormatName().Length == 0 ?
				defaultValues.GetFormatName() :
				currentValues.GetFormatName());
			// Example: a label value of "Default" with a labels value of "A.btw" gives empty,
			// because the non-empty label value is chosen before this check.
			if (fmtName.ToLower() == "default")
				fmtName = "";
			return fmtName;
		}

		public string GetCurrentPrinterName()
		{
			string printerName = (currentValues.GetPrinterName().Length == 0 ?
				defaultValues.GetPrinterName() :
				currentValues.GetPrinterName());
			if (printerName.ToLower() == "default")
				printerName = "";
			return printerName;
		}

		public string GetCurrentJobName()
		{
			string jobName = (currentValues.GetJobName().Length == 0 ?
				defaultValues.GetJobName() :
				currentValues.GetJobName());
			if (jobName.ToLower() == "default")
				jobName = "";
			return jobName;
		}

		public long GetCurrentCopies()
		{
			// Zero is a real count: a current value of 0 returns 0, while a current -1 with a
			// default of 3 returns 3. Any negative count is treated as unset.
			if (currentValues.GetCopies() > -1)
				return currentValues.GetCopies();
			if (defaultValues.GetCopies() > -1)
				return defaultValues.GetCopies();
			return -1;
		}

		public LabelAttributes()
		{
			defaultValues = new LabelAttributesData();
			currentValues = new LabelAttributesData();
		}
	}
}
