/*
 * Copies an unpacked package folder into the Scripts folder of a destination directory, walking
 * subfolders recursively. DoWork counts the source files once. CopyFiles then mirrors each folder
 * level, overwriting existing files and raising a progress event per file with a percent of that
 * count. Completion is raised once: as success after the whole tree, or as failure on the first
 * exception. When the count is zero nothing is copied and no completion event is raised.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace InDesignPluginInstaller
{
  public class CopyFilesTask : TaskBase
  {
    public string SourceDir { get; set; }
    public string DestinationDir { get; set; }
    public string PackageType { get; set; }
    public string PackageFilename { get; set; }

    public CopyFilesTask(string sourceDir, string destinationDir, string packageType)
    {
      // Source and destination get fixed subfolders: with sourceDir "C:\Temp\", packageType "Pkg"
      // and destinationDir "D:\App\", the source is "C:\Temp\Pkg" and the destination is
      // "D:\App\Scripts".
      this.SourceDir = $"{sourceDir.TrimEnd('\\')}\\{packageType}";
      this.PackageType = packageType;
      this.DestinationDir = $"{destinationDir.TrimEnd('\\')}\\Scripts";
    }
    public override void DoWork()
    {
      Tools.OutputToConsole(TraceEventType.Verbose, $"Counting files in {this.SourceDir}.");
      int count = Tools.CountFiles(SourceDir);
      Tools.OutputToConsole(TraceEventType.Verbose, $"Found {count} files in the directory.");
      if (count > 0)
      {
        try
        {
          int copied = 0;
          this.CopyFiles(this.SourceDir, this.DestinationDir, count, ref copied);
          this.OnCompleted(new TaskProgressEventArgs("Copying new files", "Finished.", 100, true));
        }
        catch (Exception ex)
        {
          // One failing file ends the whole copy, subfolders included, and completion is reported
          // once, as failed.
          this.OnCompleted(new TaskProgressEventArgs("Copying new files", $"Failed to copy file {ex.Message}.", 100, false));
        }
      }
    }

    /// <summary>
    /// Returns without effect when the source folder is missing, and creates the destination folder
    /// when needed. Each recursion passes the matching subfolder path under destinationDir together
    /// with the same total count.
    /// </summary>
    private void CopyFiles(string sourceDir, string destinationDir, int count, ref int copied)
    {
      Tools.OutputToConsole(TraceEventType.Verbose, $"Checking source directory {sourceDir}.");
      if (Directory.Exists(sourceDir))
      {
        Tools.OutputToConsole(TraceEventType.Verbose, $"Checking destination directory {destinationDir}.");
        if (!Directory.Exists(destinationDir))
        {
          Directory.CreateDirectory(destinationDir);
        }
        foreach (var filename in Directory.GetFiles(sourceDir))
        {
          // A file whose full path equals PackageFilename, ignoring case, is neither copied nor
          // counted.
          if (!filename.Equals(PackageFilename, StringComparison.OrdinalIgnoreCase))
          {
            // copied is passed by reference, so the count goes on across subfolders.
            copied++;
            string destFile = $"{destinationDir}\\{System.IO.Path.GetFileName(filename)}";
            this.OnProgressChanged(new TaskProgressEventArgs($"Copying {this.PackageType} files", $"Copying file [{filename}] to [{destFile}]", Tools.GetPercent(count, copied), false));
            File.Copy(filename, destFile, true);
          }
        }
        foreach (string directory in Directory.GetDirectories(sourceDir))
        {
          Tools.OutputToConsole(TraceEventType.Verbose, $"Copying directory {directory}.");
          this.CopyFiles(directory, $"{destinationDir}\\{Path.GetFileName(directory)}", count, ref copied);

        }
      }
    }
  }
}
