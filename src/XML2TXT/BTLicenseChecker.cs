/*
 * Decides once, at construction, whether the installed BarTender license is usable, and reports
 * the answer through IsValid. The license is accepted only if its details are present, its version
 * is 7.75 or later, its edition is Enterprise or Enterprise Print Server, and it has either no
 * expiry date or one still in the future.
 */
using System;

namespace XML2TXT
{
	internal class BTLicenseChecker
	{
		private bool mLicenseIsValid;

		public BTLicenseChecker()
		{
			mLicenseIsValid = false;

			// Basic verification only.  This does not validate the license key.
			try
			{
				BarTenderLicenseDetection.BarTenderLicensingRegistryInfo objBTLicInfo =
					new BarTenderLicenseDetection.BarTenderLicensingRegistryInfo();

				if (BarTenderLicenseDetection.BarTenderLicensingRegistryInfo.IsLicenseInfoInRegistry())
				{
					int license_version_major = BarTenderLicenseDetection.BarTenderLicensingRegistryInfo.GetMajorVersion();

					// Version 7.75 or 8.0 passes; 7.74 fails.
					if ((license_version_major > 7) || (license_version_major == 7 &&
						BarTenderLicenseDetection.BarTenderLicensingRegistryInfo.GetMinorVersion() >= 75))
					{
						if (BarTenderLicenseDetection.BarTenderLicensingRegistryInfo.IsEnterprise() ||
							BarTenderLicenseDetection.BarTenderLicensingRegistryInfo.IsEnterprisePrintServer())
						{
							if (!BarTenderLicenseDetection.BarTenderLicensingRegistryInfo.HasExpirationDate() ||
								BarTenderLicenseDetection.BarTenderLicensingRegistryInfo.GetExpirationDate() > System.DateTime.Now)
							{
								mLicenseIsValid = true;
							}
						}
					}
				}
			}
			catch (LibCommon.SException se)
			{
				throw se;
			}
			catch
			{
				// Any other failure becomes an SException, so callers handle a single exception
				// type.
				throw new LibCommon.SException("Could not verify BarTender license. " + LibCommon.Constants.SecurityTip);
			}
		}

		public bool IsValid()
		{
			return mLicenseIsValid;
		}
	}
}
