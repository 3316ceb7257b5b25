using Microsoft.Win32;

namespace Utility.ModifyRegistry
{
	/// <summary>
	/// Reads values from a subkey of HKEY_LOCAL_MACHINE.
	/// </summary>
	public class ModifyRegistry
	{
		public string SubKey { get; set; }

		/// <summary>
		/// Returns the named binary value of SubKey, or null when the key or the value is not there.
		/// </summary>
		public byte[] ReadBinary(string keyName)
		{
			RegistryKey key = Registry.LocalMachine.OpenSubKey(SubKey);
			if (key == null)
			{
				return null;
			}

			try
			{
				return (byte[])key.GetValue(keyName);
			}
			finally
			{
				key.Close();
			}
		}
	}
}
