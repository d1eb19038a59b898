/*
 * Records the installed scripts package in the Windows registry: DoWork first tries to set
 * DisplayVersion on an existing uninstall key, then calls PersistProductInRegistry to create or
 * refresh the full uninstall entry. Progress goes out through the TaskBase events at 20 and 60
 * percent, at 50 when the early version write succeeds or throws, and at 100 on completion. Every
 * path written into the entry comes from InstallInfo.TargetDir and is fixed in the constructor, so
 * TargetDir must be set before the task is built. GetVersion and GetRegKeyValue are read helpers
 * that return an empty string when the product code, the key or the value is missing.
 */
using System;
using System.Diagnostics;
using System.Linq;

namespace InDesignPluginInstaller
{
    /// <summary>
    /// Writes the uninstall entry for the product code in Program.ProductCode under HKLM and sets
    /// its version. Only the ZalvatiaSmartCanvasScripts package type changes the registry; other
    /// types only report progress.
    /// </summary>
    public class PatchProductDetailsTask : TaskBase
    {
        private string _zalvatiaScriptPanelPath = "";
        private string _zalvatiaStartupScriptsPath = "";
        private string _zalvatiaUpdatePath = "";

        public InstallInfo Info { get; set; }

        public PatchProductDetailsTask(InstallInfo info)
        {
            Info = info;
            // TrimEnd drops any trailing backslashes, so a TargetDir of "C:\App\" or "C:\App" both
            // give "C:\App\Scripts\Scripts Panel\..." with exactly one separator.
            _zalvatiaScriptPanelPath = info.TargetDir.TrimEnd('\\') + @"\Scripts\Scripts Panel\ZALVATIA";
            _zalvatiaStartupScriptsPath = info.TargetDir.TrimEnd('\\') + @"\Scripts\Startup Scripts\ZALVATIA";
            // The Updater folder is the one that InstallLocation, UninstallString and DisplayIcon
            // point at.
            _zalvatiaUpdatePath =info.TargetDir.TrimEnd('\\') + @"\Scripts\Scripts Panel\ZALVATIA\Updater";
        }

        /// <summary>
        /// Each registry step has its own try, so a failed version write still lets
        /// PersistProductInRegistry run. Only the second step's outcome reaches OnCompleted, and
        /// Successful is true only when persistence threw nothing.
        /// </summary>
        public override void DoWork()
        {
           
            string key = "";

            OnProgressChanged(new TaskProgressEventArgs("Updating product details", $"Updating Version information for product code[{Program.ProductCode}].", 20, false));

            // For other package types key stays empty, and the early version write below is
            // skipped.
            if (Info.PackageType == InstallInfo.PackageTypeE.ZalvatiaSmartCanvasScripts) {
                key = $@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{Program.ProductCode}";
            }
            

            try
            {
                if (!String.IsNullOrEmpty(Program.AppVersion) && !String.IsNullOrEmpty(key))
                {
                    // OpenSubKey returns null when the key does not exist yet, so on a first
                    // install nothing is written here; the CreateSubKey call in
                    // PersistProductInRegistry covers that case.
                    using var registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key, true);
                    if (registryKey != null)
                    {
                        registryKey.SetValue(@"DisplayVersion", Program.AppVersion);
                        registryKey.Close();
                        OnProgressChanged(new TaskProgressEventArgs("Updating product details", "Product version updated sucessfully.", 50, false));
                    }
                }
            }
            catch(Exception e)
            {
                // Exceptions from opening or writing the key, such as missing rights under HKLM,
                // are reported as progress and do not stop the task.
                OnProgressChanged(new TaskProgressEventArgs("Updating product details", $"Failed to read product version [{e.Message}]", 50, false));
            }

            OnProgressChanged(new TaskProgressEventArgs("Updating product details", $"Updating installer details for code [{Program.ProductCode}].", 60, false));
            try
            {
                // Anything thrown inside PersistProductInRegistry lands in the catch below and
                // becomes the failure message passed to OnCompleted.
                PersistProductInRegistry(Info);
                OnCompleted(new TaskProgressEventArgs("Updating product details", "Installer details updated successfully.", 100, true));
            }
            catch(Exception e)
            {
                OnCompleted(new TaskProgressEventArgs("Updating product details", $"Failed to update installer details [{e.Message}]", 100, false));
            }
        }
        /// <summary>
        /// Apart from the log line, this does nothing for any package type other than
        /// ZalvatiaSmartCanvasScripts.
        /// </summary>
        public void PersistProductInRegistry(InstallInfo info)
        {
            Tools.OutputToConsole(TraceEventType.Information, "Entering ZALVATIA SmartCanvas Plugin for Adobe InDesign information persistence");

            if (info.PackageType == InstallInfo.PackageTypeE.ZalvatiaSmartCanvasScripts)
            {
                // If this fixed Installer\Products subkey under HKCR is absent, OpenSubKey yields
                // null and the rename step is skipped.
                using var installerKeyBase = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"Installer\Products\2B2BEB6F4F380154AACD822B8AAC77A6", true);

                if (installerKeyBase != null)
                {
                    if (installerKeyBase.GetValueNames().Length != 0 && installerKeyBase.GetValueNames().Contains("ProductName"))
                    {
                        string productName = (string)installerKeyBase.GetValue("ProductName", "");
                        // Only an existing name beginning with "EFI" is replaced; any other name
                        // is left as it is.
                        if (!string.IsNullOrEmpty(productName) && productName.StartsWith("EFI"))
                        {
                            Tools.OutputToConsole(TraceEventType.Information, $"Found old product name [{productName}]");
                            installerKeyBase.SetValue("ProductName", "ZALVATIA SmartCanvas Plugin for Adobe InDesign", Microsoft.Win32.RegistryValueKind.String);
                        }
                    }
                }
                
                // CreateSubKey opens the key when it exists and creates it otherwise, so the same
                // code serves both a first install and an update.
                using var installerKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey($@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{Program.ProductCode}");
                

                installerKey.SetValue("DisplayName", "ZALVATIA SmartCanvas Plugin for Adobe InDesign", Microsoft.Win32.RegistryValueKind.String);
                installerKey.SetValue("Publisher", "Northwind Traders", Microsoft.Win32.RegistryValueKind.String);
                installerKey.SetValue("URLInfoAbout", "https://www.vendor.example", Microsoft.Win32.RegistryValueKind.String);
                installerKey.SetValue("Contact", "ZALVATIA Support", Microsoft.Win32.RegistryValueKind.String);
                installerKey.SetValue("HelpLink", "https://community.vendor.example/", Microsoft.Win32.RegistryValueKind.String);
                installerKey.SetValue("InstallLocation", $@"{_zalvatiaUpdatePath}\", Microsoft.Win32.RegistryValueKind.ExpandString);
                // The executable path is quoted because the Updater folder path contains spaces.
                // With updater path P, executable U.exe and product code C, the stored value is
                // "P\U.exe" /delete:C.
                installerKey.SetValue("UninstallString", $"\"{_zalvatiaUpdatePath}\\{Program.AppExecutableName}\" /delete:{Program.ProductCode}", Microsoft.Win32.RegistryValueKind.ExpandString);
                // RegistryKey.SetValue throws ArgumentNullException for a null value, so a null
                // AppVersion aborts the remaining writes and is reported as a failure by DoWork.
                installerKey.SetValue("DisplayVersion", Program.AppVersion, Microsoft.Win32.RegistryValueKind.String);
                // A DWORD of 1 in NoModify hides the Modify option for this entry in the Windows
                // programs list.
                installerKey.SetValue("NoModify", 1, Microsoft.Win32.RegistryValueKind.DWord);
                // The ",0" suffix selects the first icon resource inside the executable.
                installerKey.SetValue("DisplayIcon", $@"{_zalvatiaUpdatePath}\{Program.AppExecutableName},0", Microsoft.Win32.RegistryValueKind.String);
                installerKey.Close();
            }
        }
        

        /// <summary>
        /// includeWow64Node is inserted right after SOFTWARE: passing @"\WOW6432Node" reads the
        /// 32-bit registry view's uninstall key, and "" reads the native one. An empty or null
        /// product code returns "" without touching the registry.
        /// </summary>
        public string GetVersion(string productCode, string valueName, string includeWow64Node)
        {
            if (!string.IsNullOrEmpty(productCode))
            {
                string fullKeyPath = $@"SOFTWARE{includeWow64Node}\Microsoft\Windows\CurrentVersion\Uninstall\{productCode}";
                return GetRegKeyValue(fullKeyPath, valueName);
            }

            return "";
        }

        /// <summary>
        /// Opens the key read-only under HKLM and matches the value name with string.Equals, which
        /// is case-sensitive even though registry names are not. Convert.ToString turns a DWORD
        /// into its decimal text; a missing key or value returns "".
        /// </summary>
        public string GetRegKeyValue(string key, string valueName)
        {
            using var registryKey = Microsoft.Win32.Registry.LocalMachine
                .OpenSubKey(key, Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree, System.Security.AccessControl.RegistryRights.ExecuteKey);
            try
            {
                if (registryKey != null)
                {
                    foreach (var valueKeyName in registryKey.GetValueNames())
                    {
                        if (valueKeyName.Equals(valueName))
                        {
                            return Convert.ToString(registryKey.GetValue(valueKeyName));
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return "";
        }
    }
}
