/*
 * Tests three settings lookups: image colours from a CSV in the option folder, the option folder
 * path, and the UI culture and help file name chosen from a language ID. Registry values are set
 * in HKLM's 32-bit view or in HKCU, used, and then removed by WithValue. The colour and folder
 * tests set KouteizuFolders.OptionFolderOverride and reset it to null in finally blocks so later
 * lookups fall back to the registry or the default.
 */
using System;
using System.Drawing;
using System.IO;
using Microsoft.Win32;
using Xunit;
using ZalriTra.KzdLib.KzTools;

namespace ZalriTra.KzdLib.Tests
{
    /// <summary>
    /// Option folder, colours and UI language; these share static state and the registry, so they
    /// run in one class, one at a time.
    /// </summary>
    public class SettingsTests
    {
        private const string Subkey = @"Software\ZalriTra\Kouteizu";

        /// <summary>
        /// Creates the subkey if needed and sets one value, runs the action, then deletes only that
        /// value in finally; the subkey itself is left in place. Nested calls remove values in
        /// reverse order.
        /// </summary>
        private static void WithValue(RegistryKey hive, string name, object value, Action action)
        {
            using (var key = hive.CreateSubKey(Subkey))
            {
                key.SetValue(name, value);
            }
            try
            {
                action();
            }
            finally
            {
                using (var key = hive.OpenSubKey(Subkey, true))
                {
                    key.DeleteValue(name);
                }
            }
        }

        /// <summary>
        /// Opens HKLM in its 32-bit view, the view in which these tests place the machine-wide
        /// values.
        /// </summary>
        private static RegistryKey LocalMachine32()
        {
            return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
        }

        /// <summary>
        /// Uses a GUID name so each test gets its own empty folder under the temp path.
        /// </summary>
        private static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void ImageColorsComeFromTheOptionFolderFile()
        {
            var folder = NewFolder();
            // With no CSV in the folder, the default for EMPTY has a white print colour, and an
            // unknown key gives null.
            Assert.Equal(Color.FromArgb(255, 255, 255, 255), ImageColorReader.GetImageColor(ImageColorKeys.EMPTY, folder).PrintColor);
            Assert.Null(ImageColorReader.GetImageColor("NEW_KEY", folder));

            // A screen triple only (EMPTY), blank screen fields (TREE_R), nine numbers for a new
            // key, a component of 300, and a triple for CALENDAR_WORK.
            File.WriteAllLines(Path.Combine(folder, "IMAGE_COLOR.csv"), new[] {
                "EMPTY,1,2,3", "TREE_R,,,, 4,5,6", "NEW_KEY,10,20,30,40,50,60,70,80,90", "BAD,300,0,0", "CALENDAR_WORK,9,9,9" });
            KouteizuFolders.OptionFolderOverride = folder;
            try
            {
                // EMPTY takes screen 1,2,3 from the file, while its print colour keeps the white
                // default.
                var empty = ImageColorReader.GetImageColor(ImageColorKeys.EMPTY);
                Assert.Equal(Color.FromArgb(255, 1, 2, 3), empty.ScreenColor);
                Assert.Equal(Color.FromArgb(255, 255, 255, 255), empty.PrintColor);
                // Blank screen fields keep the default screen colour, and the print colour takes
                // 4,5,6.
                var tree = ImageColorReader.GetImageColor(ImageColorKeys.TREE_R);
                Assert.Equal(Color.FromArgb(255, 64, 255, 159), tree.ScreenColor);
                Assert.Equal(Color.FromArgb(255, 4, 5, 6), tree.PrintColor);
                // Of NEW_KEY's nine numbers, the last three (70,80,90) become the print default
                // colour.
                var added = ImageColorReader.GetImageColor("NEW_KEY");
                Assert.Equal(Color.FromArgb(255, 70, 80, 90), added.PrintDefaultColor);
                // The 9,9,9 row for CALENDAR_WORK does not replace its 255,255,245 default screen
                // colour.
                Assert.Equal(Color.FromArgb(255, 255, 255, 245), ImageColorReader.GetImageColor(ImageColorKeys.CALENDAR_WORK).ScreenColor);
                // The file leaves the colour list two entries longer than the defaults.
                Assert.Equal(ImageColorReader.GetDefaultImageColors().Count + 2, ImageColorReader.GetImageColors().Count);
            }
            finally
            {
                KouteizuFolders.OptionFolderOverride = null;
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void OptionFolderComesFromOverrideRegistryOrDefault()
        {
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // With no override or registry value, the folder is
            // LocalApplicationData\ZALRITRA\Kouteizu\option.
            Assert.Equal(Path.Combine(appData, "ZALRITRA", "Kouteizu", "option"), KouteizuFolders.GetOptionFolder());
            Assert.Equal("", KouteizuFolders.GetDefaultFolder(KouteizuFolders.DIR_REFERENCE));
            // A DIR_OPTION value in the 32-bit HKLM view replaces the default, and the override
            // replaces that in turn.
            WithValue(LocalMachine32(), KouteizuFolders.DIR_OPTION, "/srv/option", () =>
            {
                Assert.Equal("/srv/option", KouteizuFolders.GetOptionFolder());
                KouteizuFolders.OptionFolderOverride = "/tmp/override";
                try
                {
                    Assert.Equal("/tmp/override", KouteizuFolders.GetOptionFolder());
                }
                finally
                {
                    KouteizuFolders.OptionFolderOverride = null;
                }
            });
        }

        [Fact]
        public void UiCultureComesFromUserThenMachineLanguage()
        {
            // With only the machine value 1041 set, the culture is Japanese; a user value of 2052
            // then takes precedence and gives zh-CN.
            WithValue(LocalMachine32(), "UI_LANGID", 1041, () =>
            {
                Assert.Equal("ja", UiCulture.GetUICulture().TwoLetterISOLanguageName);
                WithValue(Registry.CurrentUser, "UI_LANGID", 2052, () => Assert.Equal("zh-CN", UiCulture.GetUICulture().Name));
            });
            WithValue(LocalMachine32(), "UI_LANGID", 3076, () => Assert.Equal("zh-HK", UiCulture.GetUICulture().Name));
            // PRIMARYLANGID keeps the low ten bits of the ID: 1041 is 0x411, giving 0x11, and 1033
            // is 0x409, giving 9.
            Assert.Equal(0x11, UiCulture.PRIMARYLANGID(1041));
            Assert.Equal(9, UiCulture.PRIMARYLANGID(1033));
            var exe = new FileInfo("/opt/kz/kouteizu.exe");
            // For Japanese the PDF keeps the executable's base name; for 1033 the name gets an ENU
            // suffix.
            Assert.Equal("/opt/kz/kouteizu.pdf", UiCulture.GetHelpFileNameByUILanguage(exe, 1041));
            Assert.Equal("/opt/kz/kouteizuENU.pdf", UiCulture.GetHelpFileNameByUILanguage(exe, 1033));
        }
    }
}
