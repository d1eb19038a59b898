/*
 * Removes the plugin from an InDesign folder. It deletes the ZALVATIA folders under the scripts
 * panel and the startup scripts, then deletes the product's uninstall key in the machine registry.
 * The product code is checked first, and anything other than the one known code ends the task with
 * a failed completion. Each removal step catches its own errors and reports them as progress, so
 * later steps still run. Once the code has passed, completion is always reported as success.
 */
using Microsoft.Win32;
using System;
using System.IO;

namespace InDesignPluginInstaller
{
  public class DeleteProductTask : TaskBase
  {
    /// <summary>
    /// The only product code this task accepts; it also names the registry key that is removed.
    /// </summary>
    private const string PluginProductCode = "{F6BEB2B2-83F4-4510-AADC-28B2A8CA776A}";
    private string _zalvatiaScriptPanelPath;
    private string _zalvatiaStartupScriptsPath;

    public string ProductCode { get; set; }

    public DeleteProductTask(string productCode, string adobeInstallDir)
    {
      // Both folders sit directly under adobeInstallDir: with "D:\App" they are
      // "D:\App\Scripts\Scripts Panel\ZALVATIA" and "D:\App\Scripts\Startup Scripts\ZALVATIA".
      this._zalvatiaScriptPanelPath = $@"{adobeInstallDir}\Scripts\Scripts Panel\ZALVATIA";
      this._zalvatiaStartupScriptsPath = $@"{adobeInstallDir}\Scripts\Startup Scripts\ZALVATIA";
      this.ProductCode = productCode;
    }

    public override void DoWork()
    {
      // Checked here, once the caller's handlers are attached; a refused code removes nothing.
      if (string.IsNullOrEmpty(this.ProductCode))
      {
        this.OnCompleted(new TaskProgressEventArgs("Uninstalling ZALVATIA SmartCanvas Plugin for Adobe InDesign", "No productcode provided", 100, false));
        return;
      }

      // Check if ZALVATIA SmartCanvas Client
      if (!this.ProductCode.Equals(PluginProductCode))
      {
        // The match is ordinal and case-sensitive, so the same GUID written in lower case is
        // refused.
        this.OnCompleted(new TaskProgressEventArgs("Uninstalling ZALVATIA SmartCanvas Plugin for Adobe InDesign", "Unknown productcode", 100, false));
        return;
      }

      //// Delete old plugin paths
      if (Directory.Exists(_zalvatiaScriptPanelPath))
      {
        // Finding an existing plugin folder marks the shared Tools.InstallationOrUpdate state as
        // an update. It is set before deletion, so it holds even if the deletion fails.
        Tools.InstallationOrUpdate = "Update";
        try
        {

          this.OnProgressChanged(new TaskProgressEventArgs("Uninstalling plugin", $"Removing {this._zalvatiaScriptPanelPath}", 75, true));
          Directory.Delete(this._zalvatiaScriptPanelPath, true);
        }
        catch (Exception ex)
        {
          this.OnProgressChanged(new TaskProgressEventArgs("Uninstalling plugin", $"Failed to remove {this._zalvatiaScriptPanelPath} [{ex.Message}]", 75, false));
        }

      }
      //// Delete old plugin paths
      if (Directory.Exists(_zalvatiaStartupScriptsPath))
      {
        Tools.InstallationOrUpdate = "Update";
        try
        {

          this.OnProgressChanged(new TaskProgressEventArgs("Uninstalling plugin", $"Removing {this._zalvatiaStartupScriptsPath}", 75, true));
          Directory.Delete(this._zalvatiaStartupScriptsPath, true);
        }
        catch (Exception ex)
        {
          this.OnProgressChanged(new TaskProgressEventArgs("Uninstalling plugin", $"Failed to remove {this._zalvatiaStartupScriptsPath} [{ex.Message}]", 75, false));
        }
      }


      // Remove product guid
      try
      {
        this.OnProgressChanged(new TaskProgressEventArgs("Uninstalling ZALVATIA SmartCanvas Plugin for Adobe InDesign", "Cleaning up Windows registry", 75, true));
        // DeleteSubKeyTree throws when the key is absent or cannot be removed, and either case
        // moves on to the 32-bit registry view under WOW6432Node.
        Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + PluginProductCode);
      }
      catch (Exception ex)
      {
        this.OnProgressChanged(new TaskProgressEventArgs("UninstallingZALVATIA SmartCanvas Plugin for Adobe InDesign", $@"Failed to delete registry key [{ex.Message}] SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{PluginProductCode}]", 75, false));
        try
        {
          this.OnProgressChanged(new TaskProgressEventArgs("Uninstalling ZALVATIA SmartCanvas Plugin for Adobe InDesign", "Cleaning up Windows registry", 75, true));
          Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\" + PluginProductCode);
        }
        catch (Exception ex2)
        {
          this.OnProgressChanged(new TaskProgressEventArgs("Uninstalling ZALVATIA SmartCanvas Plugin for Adobe InDesign", $@"Failed to delete registry key [{ex2.Message}] SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{PluginProductCode}]", 75, false));
        }
      }
      // Reached after every removal attempt, whatever its outcome.
      this.OnCompleted(new TaskProgressEventArgs("Uninstalling ZALVATIA SmartCanvas Plugin for Adobe InDesign", "Uninstallation finished.", 100, true));
    }
  }

}
