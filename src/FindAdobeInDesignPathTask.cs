using Microsoft.Win32;
using System;
using System.Security.AccessControl;

namespace InDesignPluginInstaller
{
  /// <summary>
  /// Looks up the application's install folder from the App Paths registry key and stores it in
  /// Tools.AdobeInDesignInstallPath.
  /// </summary>
  public class FindAdobeInDesignPathTask : TaskBase
  {
    /// <summary>
    /// Sentinel returned by the lookups in place of null, so callers compare strings instead of
    /// checking for null.
    /// </summary>
    private const string SUBKEYNOTFOUND = "SUBKEYNOTFOUND";
    private const string DEFAULTDIR = @"C:\Program Files\Adobe\Adobe InDesign 2023\";

    public override void DoWork()
    {
      string adobeInstallDir = GetInstallationDirectory();
      // GetInstallationDirectory always returns either a registry value or the default folder, so
      // the failure branch is reached only if the registry value is empty.
      if (!string.IsNullOrEmpty(adobeInstallDir))
      {
        Tools.AdobeInDesignInstallPath = adobeInstallDir;
        this.OnCompleted(new TaskProgressEventArgs("Search for Adobe InDesign", $"Found Adobe Indesign installation path [{adobeInstallDir}].", 100, true));
      }
      else {
        this.OnCompleted(new TaskProgressEventArgs("Search for Adobe InDesign", "Failed to find Adobe Indesign installation path.",100,false));
      }
    }

    public string GetInstallationDirectory()
    {
      this.OnProgressChanged(new TaskProgressEventArgs("Search for Adobe InDesign", "Reading Adobe InDesign application directory from registry", 10, true));
      string regValue = GetRegistryValue(@"InDesign.exe", "Path", @"");

      // The native registry view is checked first, then the 32-bit WOW6432Node view.
      if (regValue.Equals(SUBKEYNOTFOUND))
      { 
          regValue = GetRegistryValue(@"InDesign.exe", @"Path", @"\Wow6432Node");
      }
      if (regValue.Equals(SUBKEYNOTFOUND))
      {
        this.OnProgressChanged(new TaskProgressEventArgs("Search for Adobe InDesign", $"Adobe InDesign seems not to be installed, using default path [{DEFAULTDIR}].", 10, true));

        regValue = DEFAULTDIR;
      }

      // get rid of backslashes at end of directory
      regValue = regValue.TrimEnd('\\');

      return regValue;
    }

    /// <summary>
    /// returns the value assoiated with the given valuename in the given subkey, if can't reach subkey/value, returns "SUBKEYNOTFOUND", </summary>
    /// <param name = "appName">Application to read</param>
    /// <param name = "valueName">Requested Value</param>
    /// <returns>Returns Subkey/value</returns>
    private string GetRegistryValue(string appName, string valueName, string includeWow64Node)
    {
      if (string.IsNullOrEmpty(appName))
      {
        return FindAdobeInDesignPathTask.SUBKEYNOTFOUND;
      }
      // With includeWow64Node "\Wow6432Node" this yields "SOFTWARE\Wow6432Node\Microsoft\...\App
      // Paths\InDesign.exe".
      var reg = string.Format(@"SOFTWARE{0}\Microsoft\Windows\CurrentVersion\App Paths\{1}", includeWow64Node, appName);
      return this.GetRegKeyValue(reg, valueName);
    }

    /// <summary>
    /// returns the value assoiated with the given valuename in the given subkey, if can't reach subkey/value, returns "SUBKEYNOTFOUND", </summary>
    /// <param name = "key">Application path</param>
    /// <param name = "valueName">Requested Value</param>
    /// <returns>Returns Subkey/value</returns>
    private string GetRegKeyValue(string key, string valueName)
    {
      if (string.IsNullOrEmpty(key))
      {
        return FindAdobeInDesignPathTask.SUBKEYNOTFOUND;
      }
      // Opened read-only, so the lookup needs no write access to HKLM.
      using RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(key, RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey);
      if (registryKey != null)
      {
        foreach (string curValueName in registryKey.GetValueNames())
        {
          // Value names are matched case-insensitively because registry names are not
          // case-sensitive.
          if (curValueName.Equals(valueName, StringComparison.InvariantCultureIgnoreCase))
          {
            return registryKey.GetValue(curValueName).ToString();
          }
        }
      }
      return FindAdobeInDesignPathTask.SUBKEYNOTFOUND;
    }
  }
}
