using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace InDesignPluginInstaller
{
  public static class Program
  {
    public const string ProductCode = "{F6BEB2B2-83F4-4510-AADC-28B2A8CA776A}";
    private const string DeleteSwitch = "/delete:";

    public static string AppExecutableName => Path.GetFileName(Assembly.GetExecutingAssembly().Location);
    public static string AppPath => Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
    public static string AppVersion => Assembly.GetExecutingAssembly().GetName().Version.ToString();

    /// <summary>
    /// Installs or updates the plugin; with /delete:{product code}, as the uninstall entry starts
    /// it, removes it.
    /// </summary>
    [STAThread]
    public static void Main(string[] args)
    {
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);
      Application.Run(new ProgressForm(CreateInstallInfo(args)));
    }

    /// <summary>
    /// The settings of one run: where the payload is unpacked and which product code /delete names.
    /// </summary>
    public static InstallInfo CreateInstallInfo(string[] args)
    {
      var info = new InstallInfo();
      info.PackageTempPath = Path.Combine(Path.GetTempPath(), "InDesignPluginInstaller");
      // Spelled as Directory.GetFiles returns it, so that CopyFilesTask leaves the zip behind.
      info.PackagePathAndFilename = Path.Combine($"{info.PackageTempPath}\\{info.PackageType}", "PluginPayload.zip");
      foreach (string arg in args)
      {
        if (arg.StartsWith(DeleteSwitch, StringComparison.OrdinalIgnoreCase))
        {
          info.ProductCodeToDelete = arg.Substring(DeleteSwitch.Length);
        }
      }
      return info;
    }
  }
}
