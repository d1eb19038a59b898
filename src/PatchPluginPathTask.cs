using System.IO;

namespace InDesignPluginInstaller
{
  /// <summary>
  /// Checks the InDesign folder and the plugin's folder in it before the files are unpacked; a
  /// plugin folder that is already there makes the run an update.
  /// </summary>
  public class PatchPluginPathTask : TaskBase
  {
    private string _zalvatiaScriptPanelPath;

    public string AdobeInstallDir { get; set; }

    public PatchPluginPathTask(string adobeInstallDir)
    {
      this.AdobeInstallDir = adobeInstallDir;
      this._zalvatiaScriptPanelPath = $@"{adobeInstallDir}\Scripts\Scripts Panel\ZALVATIA";
    }

    public override void DoWork()
    {
      this.OnProgressChanged(new TaskProgressEventArgs("Checking plugin path", $"Looking for {this._zalvatiaScriptPanelPath}", 50, false));
      if (!Directory.Exists(this.AdobeInstallDir))
      {
        this.OnCompleted(new TaskProgressEventArgs("Checking plugin path", $"Adobe InDesign folder [{this.AdobeInstallDir}] does not exist.", 100, false));
        return;
      }

      if (Directory.Exists(this._zalvatiaScriptPanelPath))
      {
        Tools.InstallationOrUpdate = "Update";
      }
      this.OnCompleted(new TaskProgressEventArgs("Checking plugin path", $"Plugin path [{this._zalvatiaScriptPanelPath}] checked, {Tools.InstallationOrUpdate}.", 100, true));
    }
  }
}
