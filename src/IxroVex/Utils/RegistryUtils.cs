using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace IxroVex.Utils
{
	/// <summary>
	/// Registry helpers for importing the settings of an older installation.
	/// </summary>
	public static class RegistryUtils
	{
		/// <summary>
		/// Copies a key with its values and sub keys (a missing source copies nothing). Paths start
		/// with the hive (HKEY_CURRENT_USER\..., HKCU\..., HKEY_LOCAL_MACHINE\..., HKLM\...); without
		/// one HKEY_CURRENT_USER is meant. The value names in excludedValueNames (separated by
		/// commas, spaces allowed) are not copied: they belong to the installation.
		/// </summary>
		public static void CopyKey(string sourcePath, string targetPath, string excludedValueNames = null)
		{
			HashSet<string> excluded = new HashSet<string>(
				(excludedValueNames ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(n => n.Trim()).Where(n => n.Length > 0),
				StringComparer.OrdinalIgnoreCase);

			string sourceSub, targetSub;
			RegistryKey sourceHive = hiveOf(sourcePath, out sourceSub);
			RegistryKey targetHive = hiveOf(targetPath, out targetSub);

			using (RegistryKey source = sourceHive.OpenSubKey(sourceSub, false))
			{
				if (source == null)
					return;
				using (RegistryKey target = targetHive.CreateSubKey(targetSub))
				{
					copy(source, target, excluded);
				}
			}
		}

		private static void copy(RegistryKey source, RegistryKey target, HashSet<string> excluded)
		{
			foreach (string name in source.GetValueNames())
			{
				if (excluded.Contains(name))
					continue;
				target.SetValue(name, source.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames), source.GetValueKind(name));
			}
			foreach (string subName in source.GetSubKeyNames())
			{
				using (RegistryKey sourceSub = source.OpenSubKey(subName, false))
				using (RegistryKey targetSub = target.CreateSubKey(subName))
				{
					if (sourceSub != null && targetSub != null)
						copy(sourceSub, targetSub, excluded);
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
