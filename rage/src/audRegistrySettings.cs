/*
 * Reads the asset manager type from a local-machine registry key on construction. RegistryRead
 * reports whether the key existed; if it did not, AssetManagerType stays 0.
 */
using Microsoft.Win32;

namespace rage
{
	public class audRegistrySettings
	{
		public int AssetManagerType;
		public bool RegistryRead;
		public audRegistrySettings()
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Solvitra Games\\RAGE Audio\\Build Manager"))
			{
				if (key != null)
				{
					AssetManagerType = (int)key.GetValue("AssetManagerType");
					RegistryRead = true;
				}
				else
				{
					RegistryRead = false;
				}
			}
		}
	}
}
