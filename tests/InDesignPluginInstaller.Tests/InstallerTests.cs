/*
 * Tests the installer end to end against a fresh temporary folder that the constructor registers
 * as InDesign's App Paths entry. A helper runs each task's DoWork and expects exactly one
 * Complete, and the test then checks files and registry keys. Install chains six tasks: path
 * lookup, path check, unpack, copy, updater copy and product details. Each task gets what the one
 * before it left in Tools or InstallInfo. Two tests serve bytes from a local HttpListener to
 * exercise downloading, one of them with a response cut short.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace InDesignPluginInstaller.Tests
{
  /// <summary>
  /// Runs the installer's tasks in ProgressForm's order, with the arguments the form gives them,
  /// against a stand-in InDesign folder made anew for each test. The tests of this one class run
  /// one after the other, as they share the registry and Tools' state.
  /// </summary>
  public class InstallerTests
  {
    private const string AppPathsKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\InDesign.exe";
    private const string Wow64AppPathsKey = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\App Paths\InDesign.exe";
    /// <summary>
    /// The uninstall entry is keyed by the product code, so the delete tests check whether this key
    /// is still there.
    /// </summary>
    private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + Program.ProductCode;
    /// <summary>
    /// Read under HKCR; the update test seeds ProductName here to see which names the
    /// product-details task replaces.
    /// </summary>
    private const string InstallerProductKey = @"Installer\Products\2B2BEB6F4F380154AACD822B8AAC77A6";
    private const string DisplayName = "ZALVATIA SmartCanvas Plugin for Adobe InDesign";

    /// <summary>
    /// An instance field, so the new test-class instance xUnit makes for each test gives that test
    /// its own empty folder.
    /// </summary>
    private readonly string inDesignDir = NewFolder();

    /// <summary>
    /// Runs before any instance constructor, so the variable is set before the constructor's first
    /// registry call.
    /// </summary>
    static InstallerTests()
    {
      // Mono keeps the registry in files below MONO_REGISTRY_PATH and reads the variable once, at
      // the first registry access: the tests never touch the machine's registry.
      Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", NewFolder());
    }

    /// <summary>
    /// Clears whatever an earlier test left in the registry and in Tools' static properties, then
    /// registers this test's folder as InDesign's Path.
    /// </summary>
    public InstallerTests()
    {
      // Passing false keeps a missing key from throwing, as happens for the first test.
      Registry.LocalMachine.DeleteSubKeyTree(AppPathsKey, false);
      Registry.LocalMachine.DeleteSubKeyTree(Wow64AppPathsKey, false);
      Registry.LocalMachine.DeleteSubKeyTree(UninstallKey, false);
      Registry.ClassesRoot.DeleteSubKeyTree(InstallerProductKey, false);
      Registry.LocalMachine.CreateSubKey(AppPathsKey).SetValue("Path", this.inDesignDir);
      // Tools' state is static, so without this reset an earlier install's "Update" would carry
      // into the next test.
      Tools.InstallationOrUpdate = "Installation";
      Tools.AdobeInDesignInstallPath = null;
    }

    [Fact]
    public void InstallUnpacksThePluginCopiesTheUpdaterAndWritesTheUninstallEntry()
    {
      InstallInfo info = this.Install();

      string scriptsPanel = Path.Combine(this.inDesignDir, "Scripts", "Scripts Panel", "ZALVATIA");
      Assert.True(File.Exists(Path.Combine(scriptsPanel, "Placeholder.jsx")));
      Assert.True(File.Exists(Path.Combine(this.inDesignDir, "Scripts", "Startup Scripts", "ZALVATIA", "Placeholder.jsx")));
      Assert.True(File.Exists(Path.Combine(scriptsPanel, "Updater", Program.AppExecutableName)));
      // CopyFilesTask was given PackageFilename, so the payload zip must not be copied anywhere
      // under Scripts.
      Assert.Empty(Directory.GetFiles(Path.Combine(this.inDesignDir, "Scripts"), "PluginPayload.zip", SearchOption.AllDirectories));
      var details = new PatchProductDetailsTask(info);
      Assert.Equal(Program.AppVersion, details.GetVersion(Program.ProductCode, "DisplayVersion", ""));
      // The uninstall command ends with the switch that CreateInstallInfo parses back into
      // ProductCodeToDelete.
      Assert.EndsWith("/delete:{F6BEB2B2-83F4-4510-AADC-28B2A8CA776A}", details.GetRegKeyValue(UninstallKey, "UninstallString"));
      // No ZALVATIA folder existed before this install, so PatchPluginPathTask kept the default.
      Assert.Equal("Installation", Tools.InstallationOrUpdate);

      // Another package type leaves the registry alone, HKLM's root included.
      info.PackageType = InstallInfo.PackageTypeE.Unknown;
      Assert.True(Single(new PatchProductDetailsTask(info)).Successful);
      Assert.Null(Registry.LocalMachine.GetValue("DisplayVersion"));
    }

    [Fact]
    public void UpdateOverAnInstallRenamesOnlyAnEfiProductName()
    {
      // The first install creates the ZALVATIA folder, so the second run finds it and is reported
      // as an Update.
      this.Install();
      // Seeds the product entry with an EFI name, which the second install is expected to replace
      // with DisplayName.
      Registry.ClassesRoot.CreateSubKey(InstallerProductKey).SetValue("ProductName", "EFI Scripts");

      InstallInfo info = this.Install();

      Assert.Equal("Update", Tools.InstallationOrUpdate);
      Assert.Equal(DisplayName, Registry.ClassesRoot.OpenSubKey(InstallerProductKey).GetValue("ProductName"));
      // A name without EFI must survive another run of the product-details task unchanged.
      Registry.ClassesRoot.CreateSubKey(InstallerProductKey).SetValue("ProductName", "Other Scripts");
      Assert.True(Single(new PatchProductDetailsTask(info)).Successful);
      Assert.Equal("Other Scripts", Registry.ClassesRoot.OpenSubKey(InstallerProductKey).GetValue("ProductName"));
    }

    [Fact]
    public void UninstallWithThePluginsCodeRemovesItsFoldersAndUninstallKey()
    {
      this.Install();

      // The switch goes through CreateInstallInfo, as it would from the uninstall entry's command
      // line.
      Assert.True(Single(NewDeleteProductTask($"/delete:{Program.ProductCode}")).Successful);

      Assert.False(Directory.Exists(Path.Combine(this.inDesignDir, "Scripts", "Scripts Panel", "ZALVATIA")));
      Assert.False(Directory.Exists(Path.Combine(this.inDesignDir, "Scripts", "Startup Scripts", "ZALVATIA")));
      Assert.Null(Registry.LocalMachine.OpenSubKey(UninstallKey));
    }

    [Theory]
    [InlineData("{00000000-0000-0000-0000-000000000000}", "Unknown productcode")]
    [InlineData("", "No productcode provided")]
    public void UninstallWithAnotherOrNoCodeRemovesNothing(string productCode, string message)
    {
      this.Install();

      // Both cases must fail with their own message and leave the folders and the uninstall key in
      // place.
      TaskProgressEventArgs completed = Single(NewDeleteProductTask($"/delete:{productCode}"));

      Assert.False(completed.Successful);
      Assert.Equal(message, completed.Message);
      Assert.True(Directory.Exists(Path.Combine(this.inDesignDir, "Scripts", "Scripts Panel", "ZALVATIA")));
      Assert.True(Directory.Exists(Path.Combine(this.inDesignDir, "Scripts", "Startup Scripts", "ZALVATIA")));
      Assert.NotNull(Registry.LocalMachine.OpenSubKey(UninstallKey));
    }

    [Fact]
    public void PathSearchFallsBackToWow6432NodeThenToTheDefaultFolder()
    {
      // Without the false argument this throws if the key is missing, so it also confirms that the
      // constructor created the key.
      Registry.LocalMachine.DeleteSubKeyTree(AppPathsKey);
      // The expected result has no trailing backslash, so the lookup must drop the one written
      // here.
      Registry.LocalMachine.CreateSubKey(Wow64AppPathsKey).SetValue("Path", this.inDesignDir + "\\");

      Assert.True(Single(new FindAdobeInDesignPathTask()).Successful);
      Assert.Equal(this.inDesignDir, Tools.AdobeInDesignInstallPath);

      Registry.LocalMachine.DeleteSubKeyTree(Wow64AppPathsKey);

      Assert.True(Single(new FindAdobeInDesignPathTask()).Successful);
      // With neither key present, the task still succeeds and falls back to a fixed default
      // folder.
      Assert.Equal(@"C:\Program Files\Adobe\Adobe InDesign 2023", Tools.AdobeInDesignInstallPath);
    }

    [Fact]
    public void CopyIntoADestinationThatCannotBeWrittenCompletesOnceAsFailed()
    {
      string sourceDir = NewFolder();
      Directory.CreateDirectory(Path.Combine(sourceDir, "ZalvatiaSmartCanvasScripts", "Scripts Panel"));
      File.WriteAllText(Path.Combine(sourceDir, "ZalvatiaSmartCanvasScripts", "Scripts Panel", "Placeholder.jsx"), "");
      // A file named Scripts blocks creating Scripts\Scripts Panel under the target, so the copy
      // must fail.
      File.WriteAllText(Path.Combine(this.inDesignDir, "Scripts"), "a file where the Scripts folder belongs");

      // Single also proves that the failure is reported by one Complete, not one per file.
      TaskProgressEventArgs completed = Single(new CopyFilesTask(sourceDir, this.inDesignDir, "ZalvatiaSmartCanvasScripts"));

      Assert.False(completed.Successful);
      Assert.StartsWith("Failed to copy file", completed.Message);
    }

    [Fact]
    public void PackageDownloadFetchesThePackageServedOverHttp()
    {
      // 5000 bytes that vary, so a truncated or shifted copy would not compare equal.
      byte[] package = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
      HttpListener listener = Serve(package, package.Length);
      string url = listener.Prefixes.Single();
      string tempDir = NewFolder();
      string packagePath = Path.Combine(tempDir, $"package-{Guid.NewGuid()}.zip");
      var task = new PackageDownloadTask(tempDir, packagePath, url + "package.zip", "ZalvatiaSmartCanvasScripts");
      int progressReports = 0;
      // Counts ProgressChanged calls to show that the download reported progress before it
      // completed.
      task.ProgressChanged += (sender, e) => progressReports++;

      TaskProgressEventArgs completed = Single(task);
      // Stopping the listener makes the responder thread's GetContext throw, which ends that
      // thread.
      listener.Stop();

      Assert.True(completed.Successful);
      Assert.True(progressReports > 0);
      Assert.Equal(package, File.ReadAllBytes(packagePath));
    }

    [Fact]
    public void DownloadWhoseConnectionEndsEarlyEndsReportedOnceAsInterrupted()
    {
      // Announces 8000 bytes but sends 5000 and then aborts, so the client sees the connection end
      // early.
      HttpListener listener = Serve(new byte[5000], 8000);
      var downloader = new FileDownloader(listener.Prefixes.Single() + "package.zip", Path.Combine(NewFolder(), "package.zip"));
      var states = new List<FileDownloader.DownloadStateE>();
      downloader.DownloadCompleted += (message, state) => states.Add(state);

      // Runs on its own thread, so a hung download fails the test after 30 seconds instead of
      // blocking the run.
      var download = new Thread(downloader.Download) { IsBackground = true };
      download.Start();
      bool ended = download.Join(TimeSpan.FromSeconds(30));
      listener.Stop();

      Assert.True(ended, "The download never ended.");
      // The cut connection must end as Canceled, and DownloadCompleted must fire exactly once.
      Assert.Equal(FileDownloader.DownloadStateE.Canceled, Assert.Single(states));
    }

    /// <summary>
    /// The install chain as ProgressForm runs it, each step started by the one before it.
    /// </summary>
    private InstallInfo Install()
    {
      // No arguments, so CreateInstallInfo sets no product code to delete.
      InstallInfo info = Program.CreateInstallInfo(new string[0]);
      string packageType = info.PackageType.ToString();
      Assert.True(Single(new FindAdobeInDesignPathTask()).Successful);
      // TargetDir takes the path that FindAdobeInDesignPathTask left in Tools, which here is the
      // folder the constructor registered.
      info.TargetDir = Tools.AdobeInDesignInstallPath;
      Assert.True(Single(new PatchPluginPathTask(Tools.AdobeInDesignInstallPath)).Successful);
      Assert.True(Single(new ExtractFileTask(info.PackagePathAndFilename, info.PackageTempPath, packageType)).Successful);
      Assert.True(Single(new CopyFilesTask(info.PackageTempPath, info.TargetDir, packageType) { PackageFilename = info.PackagePathAndFilename }).Successful);
      Assert.True(Single(new CopyUpdaterTask(Program.AppPath, Tools.AdobeInDesignInstallPath)).Successful);
      Assert.True(Single(new PatchProductDetailsTask(info)).Successful);
      return info;
    }

    /// <summary>
    /// The removal as ProgressForm runs it for the uninstall entry's command line.
    /// </summary>
    private static DeleteProductTask NewDeleteProductTask(string commandLineSwitch)
    {
      InstallInfo info = Program.CreateInstallInfo(new[] { commandLineSwitch });
      // Resolves the InDesign folder through the same registry lookup the install used, so the
      // removal targets the same folder.
      return new DeleteProductTask(info.ProductCodeToDelete, new FindAdobeInDesignPathTask().GetInstallationDirectory());
    }

    /// <summary>
    /// Runs the task and returns what its one Complete reported.
    /// </summary>
    private static TaskProgressEventArgs Single(TaskBase task)
    {
      var completed = new List<TaskProgressEventArgs>();
      // The events are declared as plain EventHandler, so the arguments are cast back to the
      // task's report type.
      task.Complete += (sender, e) => completed.Add((TaskProgressEventArgs)e);
      task.DoWork();
      // Fails when Complete fired zero or several times, so each caller also checks that the task
      // completes once.
      return Assert.Single(completed);
    }

    /// <summary>
    /// Serves body at every path on 127.0.0.1, announcing declaredLength; a body shorter than that
    /// ends with the connection cut.
    /// </summary>
    private static HttpListener Serve(byte[] body, long declaredLength)
    {
      var listener = new HttpListener();
      // FreePort returns a port that was free a moment earlier.
      listener.Prefixes.Add($"http://127.0.0.1:{FreePort()}/");
      listener.Start();
      // A background thread, so a listener left running cannot keep the test process alive.
      new Thread(() => Respond(listener, body, declaredLength)) { IsBackground = true }.Start();
      return listener;
    }

    private static void Respond(HttpListener listener, byte[] body, long declaredLength)
    {
      while (listener.IsListening)
      {
        HttpListenerContext context;
        try
        {
          context = listener.GetContext();
        }
        catch (HttpListenerException)
        {
          // GetContext throws once Stop is called, and that ends the loop.
          return;
        }
        // Set even for HEAD, so a client can read the announced size without a body.
        context.Response.ContentLength64 = declaredLength;
        if (context.Request.HttpMethod != "HEAD")
        {
          context.Response.OutputStream.Write(body, 0, body.Length);
        }
        if (body.Length < declaredLength)
        {
          // Abort resets the connection instead of finishing the response, so the client receives
          // fewer bytes than announced.
          context.Response.Abort();
        }
        else
        {
          context.Response.Close();
        }
      }
    }

    private static int FreePort()
    {
      // Binding to port 0 lets the operating system pick a free port, which is released at once
      // for HttpListener to take.
      var probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      int port = ((IPEndPoint)probe.LocalEndpoint).Port;
      probe.Stop();
      return port;
    }

    private static string NewFolder()
    {
      // A GUID name under the temp path gives a new, empty folder on each call.
      return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
    }
  }
}
