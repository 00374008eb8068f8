using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BelsaTra.BaseServicesNet;
using Microsoft.Win32;

namespace IxroVex.Utils
{
	/// <summary>
	/// Registry helpers for importing the settings of an older installation into the settings store.
	/// </summary>
	public static class RegistryUtils
	{
		/// <summary>
		/// Copies a key's values and sub keys (a missing source copies nothing) into the program's
		/// settings store (Config): the target is the key's path there, e.g. USER\Common, where
		/// the value Language becomes USER.Common.Language. Source paths start with the hive
		/// (HKEY_CURRENT_USER\..., HKCU\..., HKEY_LOCAL_MACHINE\..., HKLM\...); without one
		/// HKEY_CURRENT_USER is meant. The value names in excludedValueNames (separated by
		/// commas, spaces allowed) are not copied: they belong to the installation.
		/// </summary>
		public static void CopyKey(string sourcePath, string targetPath, string excludedValueNames = null)
		{
			HashSet<string> excluded = new HashSet<string>(
				(excludedValueNames ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(n => n.Trim()).Where(n => n.Length > 0),
				StringComparer.OrdinalIgnoreCase);

			string sourceSub;
			RegistryKey sourceHive = hiveOf(sourcePath, out sourceSub);

			using (RegistryKey source = sourceHive.OpenSubKey(sourceSub, false))
			{
				if (source != null)
					copy(source, targetPath.Replace('\\', '.'), excluded);
			}
		}

		private static void copy(RegistryKey source, string target, HashSet<string> excluded)
		{
			foreach (string name in source.GetValueNames())
			{
				object value = source.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
				if (!excluded.Contains(name) && !(value is Array))
					Config.Instance.Set(target + "." + name, Convert.ToString(value, CultureInfo.InvariantCulture));
			}
			foreach (string subName in source.GetSubKeyNames())
			{
				using (RegistryKey sourceSub = source.OpenSubKey(subName, false))
				{
					if (sourceSub != null)
						copy(sourceSub, target + "." + subName, excluded);
				}
			}
		}

		private static RegistryKey hiveOf(string path, out string subKey)
		{
			path = (path ?? string.Empty).Trim().TrimStart('\\');
			int slash = path.IndexOf('\\');
			string first = slash < 0 ? path : path.Substring(0, slash);
			string rest = slash < 0 ? string.Empty : path.Substring(slash + 1);
			switch (first.ToUpperInvariant())
			{
				case "HKEY_CURRENT_USER":
				case "HKCU":
					subKey = rest;
					return Registry.CurrentUser;
				case "HKEY_LOCAL_MACHINE":
				case "HKLM":
					subKey = rest;
					return Registry.LocalMachine;
				case "HKEY_CLASSES_ROOT":
				case "HKCR":
					subKey = rest;
					return Registry.ClassesRoot;
				case "HKEY_USERS":
				case "HKU":
					subKey = rest;
					return Registry.Users;
				default:
					subKey = path;
					return Registry.CurrentUser;
			}
		}
	}
}
