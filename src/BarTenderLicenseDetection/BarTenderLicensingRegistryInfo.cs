/*
 * Reads a binary license record from a registry value and exposes its fields through static
 * queries. The instance constructor fills the shared static fields, so the queries give meaningful
 * values only after one instance has been built. Until then every field is zero. Each field is
 * unpacked little-endian at a fixed offset by one helper.
 */
using System;
using Microsoft.Win32;
using l_utility=Utility.ModifyRegistry;

namespace BarTenderLicenseDetection
{
	public class BarTenderLicensingRegistryInfo
	{
		/// <summary>
		/// Record layout by byte offset: 0-3, 4, 5, 6-7, 8-11, 12-13, 14-15 and 16-23. A record
		/// shorter than 24 bytes fails with an index error.
		/// </summary>
		struct BarTenderLicense
		{
			public UInt32 crc32;
			public byte majorVersion;
			public byte minorVersion;
			public UInt16 buildNumber;
			public UInt32 flags;
			public UInt16 edition;
			public UInt16 languageTier;
			public Int64 expirationDate;
		}

		static BarTenderLicense mBTLicenseInfo = new BarTenderLicense();
		static bool mGotLicenseInfoFromRegistry = false;
		static DateTime mExpirationDate = new DateTime();

		public static bool IsLicenseInfoInRegistry() { return mGotLicenseInfoFromRegistry; }

		public static int GetMajorVersion()
		{
			return mBTLicenseInfo.majorVersion;
		}

		public static int GetMinorVersion()
		{
			return mBTLicenseInfo.minorVersion;
		}

		public static int GetBuildNumber()
		{
			return mBTLicenseInfo.buildNumber;
		}

		public static bool IsUltraLite()
		{
			return mBTLicenseInfo.edition == 0;
		}

		public static bool IsBasic()
		{
			return mBTLicenseInfo.edition == 1;
		}

		public static bool IsPro()
		{
			return (mBTLicenseInfo.edition == 4) || (mBTLicenseInfo.edition == 5);
		}

		public static bool IsEnterprise()
		{
			// And binds tighter than or, so this matches editions 6 to 10 or exactly 12; edition
			// 11 matches neither.
			return (mBTLicenseInfo.edition >= 6) && (mBTLicenseInfo.edition <= 10) ||
				   (mBTLicenseInfo.edition == 12);
		}

		public static bool IsEnterprisePrintServer()
		{
			return mBTLicenseInfo.edition == 13;
		}

		public static bool IsChineseOnlyLanguageTier() { return mBTLicenseInfo.languageTier == 0; }
		public static bool IsEnglishOnlyLanguageTier() { return mBTLicenseInfo.languageTier == 1; }
		public static bool IsAllExceptJapaneseLanguageTier() { return mBTLicenseInfo.languageTier == 2; }
		public static bool IsAllLanguageTier() { return mBTLicenseInfo.languageTier == 3; }

		public static bool HasExpirationDate()
		{
			// True when either of the two low flag bits is set; the all-ones flags of a missing
			// record set both.
			return (mBTLicenseInfo.flags & 3u) != 0;
		}

		public static DateTime GetExpirationDate() { return mExpirationDate; }

		public BarTenderLicensingRegistryInfo()
		{
			try
			{
				l_utility.ModifyRegistry registry = new l_utility.ModifyRegistry();
				registry.SubKey = "SOFTWARE\\Seagull Scientific\\BarTender\\Licensing";
				byte[] bytes = registry.ReadBinary("Info");

				mGotLicenseInfoFromRegistry = bytes != null;

				if (mGotLicenseInfoFromRegistry)
				{
					mBTLicenseInfo.crc32 = ReadUint(bytes, 0);
					mBTLicenseInfo.majorVersion = bytes[4];
					mBTLicenseInfo.minorVersion = bytes[5];
					mBTLicenseInfo.buildNumber = ReadUshort(bytes, 6);
					mBTLicenseInfo.flags = ReadUint(bytes, 8);
					mBTLicenseInfo.edition = ReadUshort(bytes, 12);
					mBTLicenseInfo.languageTier = ReadUshort(bytes, 14);
					mBTLicenseInfo.expirationDate = ReadLong(bytes, 16);

					// The stored value is added to the base date as 100-nanosecond ticks; a result
					// outside the DateTime range throws.
					mExpirationDate = (new DateTime(1601, 1, 1)).Add(new TimeSpan(mBTLicenseInfo.expirationDate));
				}
				else
				{
					// These all-ones values match no edition or language-tier query, but make
					// HasExpirationDate true; mExpirationDate keeps its earlier value.
					mBTLicenseInfo.crc32 = 0xffffffff;
					mBTLicenseInfo.majorVersion = 0xff;
					mBTLicenseInfo.minorVersion = 0xff;
					mBTLicenseInfo.buildNumber = 0xffff;
					mBTLicenseInfo.flags = 0xffffffff;
					mBTLicenseInfo.edition = 0xffff;
					mBTLicenseInfo.languageTier = 0xffff;
					mBTLicenseInfo.expirationDate = 0x7fffffffffffffff;
				}
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Byte i is shifted left by 8*i, so bytes 0x34, 0x12 give 0x1234. Each byte is widened to
		/// long first, so the last byte of an eight-byte read lands in bits 56-63.
		/// </summary>
		static private Int64 ConvertByteDataToInt(byte[] bytes, int numBytes, int index)
		{
			long packedInt = 0;
			for (int i = 0; i < numBytes; i++)
			{
				packedInt += (long)bytes[index + i] << (8 * i);
			}

			return packedInt;
		}

		static private Int64 ReadLong(byte[] bytes, int index) { return ConvertByteDataToInt(bytes, sizeof(Int64), index); }
		static private UInt32 ReadUint(byte[] bytes, int index) { return (UInt32)ConvertByteDataToInt(bytes, sizeof(UInt32), index); }
		static private UInt16 ReadUshort(byte[] bytes, int index) { return (UInt16)ConvertByteDataToInt(bytes, sizeof(UInt16), index); }
	}
}
