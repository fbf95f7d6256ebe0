/*
 * Reads and writes values under the current user's registry hive, creating each key if missing.
 * Any failure, such as a value that isn't a string, returns the default on read and is dropped on
 * write.
 */
using Microsoft.Win32;
namespace JALMENIA.SourceControl.Gui
{
	public static class RegistryWork
	{
		public static string GetStringValue(string key, string valueName, string defaultValue)
		{
			try
			{
				using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(key))
				{
					return (string)regKey.GetValue(valueName, defaultValue);
				}
			}
			catch
			{ 
				return defaultValue;
			}
		}

		public static void SetValue(string value, string key, object valueData)
		{
			try
			{
				using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(key))
				{
					regKey.SetValue(value, valueData);
				}
			}
			catch
			{}
		}
	}
}
