/*
 * Resolves Kouteizu folder locations by name. A value from a machine-wide registry key is used
 * first when asked for, and otherwise a per-name default under LocalApplicationData, Program Files
 * (x86) or the Personal folder. Only the option folder chains these lookups, with a settable
 * override taking precedence over both.
 */
using System;
using System.IO;

namespace ZalriTra.KzdLib.KzTools {
	public static class KouteizuFolders {
		/// <summary>
		/// Opened in the 32-bit registry view of HKLM, so a 64-bit process reads the same
		/// redirected key a 32-bit process would.
		/// </summary>
		private const string Subkey = @"Software\ZalriTra\Kouteizu";

		/// <summary>
		/// These names serve both as registry value names and as selectors in GetDefaultFolder.
		/// </summary>
		public const string DIR_HOME = "DIR_HOME";
		public const string DIR_SYMBOL = "DIR_SYMBOL";
		public const string DIR_REFERENCE = "DIR_REFERENCE";
		public const string DIR_TEMPORARY = "DIR_TEMPORARY";
		public const string DIR_TRANSPORT = "DIR_TRANSPORT";
		public const string DIR_TEMPLATE = "DIR_TEMPLATE";
		public const string DIR_DOCUMENT = "DIR_DOCUMENT";
		public const string DIR_OPTION = "DIR_OPTION";
		public const string DIR_SAMPLE = "DIR_SAMPLE";
		public const string DIR_MASTER = "DIR_MASTER";

		/// <summary>
		/// Option folder override.
		/// This property is for unit testing purpose.
		/// When this is null, GetOptionFolder() uses registry, then default folder.
		/// </summary>
		public static string OptionFolderOverride {
			get; set;
		}

		public static string GetOptionFolder() {
			// Each ?? step falls through only on null. The DIR_OPTION default is always a combined
			// path, so the result is never null.
			return OptionFolderOverride ?? GetFolderFromRegistry(DIR_OPTION) ?? GetDefaultFolder(DIR_OPTION);
		}

		public static string GetFolderFromRegistry(string valueName) {
			using (var key = Microsoft.Win32.RegistryKey.OpenBaseKey(
					Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32).OpenSubKey(Subkey)) {
				if (key != null) {
					// The as cast yields null for a missing or non-string value, and an empty
					// string is also treated as unset, so the caller moves on to the next source.
					string folder = key.GetValue(valueName) as string;
					if (!string.IsNullOrEmpty(folder)) {
						return folder;
					}
				}
			}

			// Fall back to other methods.
			return null;
		}

		/// <summary>
		/// Names without a case, including DIR_REFERENCE, DIR_SAMPLE and unknown names, return
		/// string.Empty instead of null. A ?? chain would therefore stop at them rather than fall
		/// through.
		/// </summary>
		public static string GetDefaultFolder(string valueName) {
			switch (valueName) {
			case DIR_HOME:
				return GetDefaultHomeFolder();
			case DIR_SYMBOL:
				return Path.Combine(GetDefaultHomeFolder(), "symbol");
			case DIR_TEMPORARY:
				return GetLocalAppDataFolder("temporary");
			case DIR_TRANSPORT:
				return GetLocalAppDataFolder("transport");
			case DIR_TEMPLATE:
				return GetLocalAppDataFolder("templates");
			case DIR_OPTION:
				return GetLocalAppDataFolder("option");
			case DIR_MASTER:
				return GetLocalAppDataFolder("masters");
			case DIR_DOCUMENT:
				return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			default:
				// DIR_REFERENCE, DIR_SAMPLE: no default folder.
				return string.Empty;
			}
		}

		/// <summary>
		/// Builds the path under the user's LocalApplicationData folder, ZALRITRA\Kouteizu\subFolder.
		/// The folder is not created here.
		/// </summary>
		private static string GetLocalAppDataFolder(string subFolder) {
			// For example, "option" gives LocalApplicationData\ZALRITRA\Kouteizu\option.
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
				"ZALRITRA", "Kouteizu", subFolder);
		}

		private static string GetDefaultHomeFolder() {
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
				"ZalriTra", "kouteizu");
		}
	}
}
