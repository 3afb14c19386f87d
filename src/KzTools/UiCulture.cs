/*
 * Chooses the CultureInfo for the user interface from a stored language ID. It checks the
 * current-user registry first, then the 32-bit local-machine view, then the OS UI culture. The
 * resulting ID is matched to an exact LCID, then to any culture with the same primary language,
 * and finally falls back to CurrentUICulture. It also derives a help PDF path by language.
 */
using Microsoft.Win32;
using System;
using System.Linq;

namespace ZalriTra.KzdLib.KzTools
{
  public class UiCulture
  {
    static readonly System.Globalization.CultureInfo JapaneseCulture = new System.Globalization.CultureInfo("ja");
    static readonly System.Globalization.CultureInfo EnglishCulture = new System.Globalization.CultureInfo("en");
    static readonly System.Globalization.CultureInfo ChineseCulture = new System.Globalization.CultureInfo("zh-cn");
    const string Subkey = @"Software\ZalriTra\Kouteizu";
    /// <summary>
    /// Keeps the low 10 bits of the low 16 bits. For example, 1041 (0x0411) gives 0x11 = 17, and
    /// 1033 (0x0409) gives 9.
    /// </summary>
    public static int PRIMARYLANGID(int lcid)
    {
      return (ushort)(lcid) & 0x3ff; // 0x3ffは (ushort)0xfc00 のビットを反転した値
    }
    private static int GetUiLangId()
    {
      using (var subKey = Registry.CurrentUser.OpenSubKey(Subkey))
      {
        if (subKey != null)
        {
          // Convert.ToInt32 turns a missing value (null) into 0, so an absent entry counts the
          // same as a stored 0.
          return Convert.ToInt32(subKey.GetValue("UI_LANGID"));
        }
      }
      return 0;
    }
    private static int GetUiLangIdLocalMachine()
    {
      // Reads the 32-bit registry view explicitly, so the same key is found from both 32-bit and
      // 64-bit processes.
      using (var subKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(Subkey))
      {
        if (subKey != null)
        {
          return Convert.ToInt32(subKey.GetValue("UI_LANGID"));
        }
      }
      return 1033; // レジストリのキーが開けなかった場合は英語 (1033) とみなす
    }



    public static System.Globalization.CultureInfo GetUICulture()
    {
      int langId = GetUiLangId();
      int primaryLangId;
      if (langId == 0)
      {
        primaryLangId = langId = GetUiLangIdLocalMachine();
        // The OS UI language is consulted only when both stored settings are 0. Only Japanese and
        // English are mapped directly here; anything else falls through to the search below with
        // the UI culture's LCID.
        if (primaryLangId == 0)
        {
          var uiCultureLcid = System.Globalization.CultureInfo.CurrentUICulture.LCID;
          primaryLangId = langId = uiCultureLcid;
          if (PRIMARYLANGID(uiCultureLcid) == 17)
          {
            return JapaneseCulture;
          }
          else if (PRIMARYLANGID(uiCultureLcid) == 9)
          {
            return EnglishCulture;
          }
        }
      }
      else
      {
        primaryLangId = langId;
      }
      // langId keeps the full ID for an exact match, while primaryLangId is reduced for the
      // broader match.
      primaryLangId = PRIMARYLANGID(primaryLangId);
      var cis = System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.AllCultures);
      // The second search takes the first culture in GetCultures order that shares the primary
      // language.
      return cis.FirstOrDefault(ci => ci.LCID == langId)
        ?? cis.FirstOrDefault(ci => PRIMARYLANGID(ci.LCID) == primaryLangId)
        ?? System.Globalization.CultureInfo.CurrentUICulture;
    }
    /// <summary>
    /// このメソッドは古い仕掛けのもので一般的な用途に使用を希望する場合はご相談下さい。
    /// </summary>
    public static string GetHelpFileNameByUILanguage(System.IO.FileInfo exeFile, int lcId)
    {
      // Primary language 0x11 takes the exe path with its extension replaced by .pdf; any other
      // language gets ENU.pdf, so Tool.exe becomes Tool.pdf or ToolENU.pdf.
      if (PRIMARYLANGID(lcId) == 0x11)
      {
        return exeFile.FullName.Substring(0, exeFile.FullName.Length - exeFile.Extension.Length) + ".pdf";
      }
      else
      {
        return exeFile.FullName.Substring(0, exeFile.FullName.Length - exeFile.Extension.Length) + "ENU.pdf";
      }
    }
  }
}
