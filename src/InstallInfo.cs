/*
 * Holds the settings of one plugin installation as plain settable properties with no behavior.
 */
namespace InDesignPluginInstaller
{
  public class InstallInfo
  {
    public string PackageTempPath { get; set; }
    public string PackagePathAndFilename { get; set; }
    public string UpdaterPath { get; set; }
    public string DownloadUrl { get; set; }
    public string TargetDir { get; set; }
    public string IgnoreRequirements { get; set; }
    /// <summary>
    /// A new instance starts with ZalvatiaSmartCanvasScripts rather than Unknown, the enum's zero
    /// value.
    /// </summary>
    public PackageTypeE PackageType { get; set; } = PackageTypeE.ZalvatiaSmartCanvasScripts;

    public bool ProductInstalled { get; set; }
    public string ProductCodeToDelete { get; set; }

    public enum PackageTypeE
    {
      Unknown,
      ZalvatiaSmartCanvasScripts
    }
  }
}
