/*
 * Provides the main package for installation, either from the working directory or by downloading
 * it to PackagePathAndFilename. A static download id shared by all instances lets only one
 * download start: DoWork runs only while the id is empty, and sets it before a download begins.
 * The FileDownloader runs synchronously inside DoWork, with its events mapped to this task's
 * progress and completion events. Any download failure or unsuccessful outcome ends the whole
 * process.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace InDesignPluginInstaller
{
  public class PackageDownloadTask : TaskBase
  {
    /// <summary>
    /// Empty means no download has started; nothing in this class clears it again.
    /// </summary>
    public static string PackageDownloadId = "";

    public PackageDownloadTask(string packageTempPath, string packagePathAndFilename, string packageDownloadUrl, string packageType)
    {
      this.PackageTempPath = packageTempPath;
      this.PackageDownloadUrl = packageDownloadUrl;
      this.PackagePathAndFilename = packagePathAndFilename;
      this.PackageFilename = Path.GetFileName(packagePathAndFilename);
      this.PackageType = packageType;
      IsPackageLocallyAvailable = false;
      LocalPackagePathAndFilename = "";
    }

    public string PackageTempPath { get; set; }
    public string PackagePathAndFilename { get; set; }
    public string PackageFilename { get; set; }
    public string PackageDownloadUrl { get; set; }
    public string PackageType { get; set; }

    public bool IsPackageLocallyAvailable { get; set; }
    public string LocalPackagePathAndFilename { get; set; }
    
    public override void DoWork()
    {
      if (string.IsNullOrEmpty(PackageDownloadId))
      {
        // Create temp directory
        try
        {
          // A failure here is only logged, and the task goes on.
          Directory.CreateDirectory(this.PackageTempPath);
        }

        catch (Exception ex)
        {
          Tools.OutputToConsole(TraceEventType.Error, $"Failed to create temp directory [{this.PackageTempPath}], {ex.Message}");
        }

        // Check if installation files packages is locally available
        if (File.Exists(this.PackageFilename))
        {
          // PackageFilename has no folder, so File.Exists resolves it against the current working
          // directory.
          Tools.OutputToConsole(TraceEventType.Information, $"Main package [{this.PackageFilename}] was found to be already present in local directory [{Directory.GetCurrentDirectory()}] - skipping the download.");
          IsPackageLocallyAvailable = true;
          LocalPackagePathAndFilename = $@"{Directory.GetCurrentDirectory()}\{this.PackageFilename}";
          // A local copy is reported as finished through the same handler as a download. This path
          // does not set the download id and does not copy the file to PackagePathAndFilename; its
          // location is only in LocalPackagePathAndFilename.
          this.FdOnDownloadCompleted("", FileDownloader.DownloadStateE.Downloaded);
          return;
        }

        // Create new download and start it
        Tools.OutputToConsole(TraceEventType.Information, $"Main package [{this.PackageFilename}] was not found in local directory [{Directory.GetCurrentDirectory()}].");
        Tools.OutputToConsole(TraceEventType.Information, $"[{this.TaskId}] Starting download from [{this.PackageDownloadUrl}]");
        // Download writes straight to PackagePathAndFilename, not to the working directory.
        FileDownloader fd = new FileDownloader(this.PackageDownloadUrl, this.PackagePathAndFilename);
        try
        {
          // Only one main package should be downloaded at a time
          if (string.IsNullOrEmpty(PackageDownloadId))
          {
            // Create download id for this download, the id is used as a flag in the FDOnDownloadCompleted event handler so that only the watch only the finish of this particular download
            PackageDownloadId = Guid.NewGuid().ToString();

            Tools.OutputToConsole(TraceEventType.Information, $"Download Id created: [{PackageDownloadId}]");

            // Register for download events so that the application knows when the download is completed
            fd.DownloadProgress += FdOnDownloadProgress;
            fd.DownloadCompleted += FdOnDownloadCompleted;

            // Start the download
            fd.Download();
          }
        }
        catch (Exception ex)
        {
          Tools.OutputToConsole(TraceEventType.Error, $"Failed to download installation file from [{this.PackageDownloadUrl}], {ex}");
          // Any exception from the download, including an invalid URL or an unwritable file,
          // terminates the process with exit code -100.
          Environment.Exit(-100);
        }
        finally
        {
          fd.DownloadProgress -= FdOnDownloadProgress;
          fd.DownloadCompleted -= FdOnDownloadCompleted;
        }
      }
      else
      {
        Tools.OutputToConsole(TraceEventType.Warning, $"Another package download [{PackageDownloadId}] is in progress.");
      }
    }

    private void FdOnDownloadCompleted(string message, FileDownloader.DownloadStateE downloadState)
    {
      // Downloaded raises this task's completion; a canceled or interrupted download logs the
      // message and exits the process with code -1.
      if (downloadState == FileDownloader.DownloadStateE.Downloaded)
      {
        OnCompleted(new TaskProgressEventArgs($"Downloading {this.PackageType} package", "Download finished.", 100, true));
      }
      else
      {
        Tools.OutputToConsole(TraceEventType.Error, message);
        Environment.Exit(-1);
      }
    }

    private void FdOnDownloadProgress(string message, short percent, double currentSpeed)
    {
      // The FileDownloader percent becomes the task percent, and its message is wrapped together
      // with the speed in bytes per second.
      OnProgressChanged(new TaskProgressEventArgs($"Downloading {this.PackageType} package", $"Downloaded {percent}% - {message} [{currentSpeed} bytes/sec]", percent, false));
    }
  }
}
