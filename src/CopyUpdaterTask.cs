/*
 * Copies the application executable from the source folder into the Updater folder under the
 * ZALVATIA scripts panel of the InDesign folder, replacing any existing copy. Creating the folder
 * and copying the file are tried separately. A folder failure is only reported as progress, and
 * the copy is still attempted. Completion is raised once, with success or with the copy error.
 */
using System;
using System.IO;

namespace InDesignPluginInstaller
{
  public class CopyUpdaterTask : TaskBase
  {
    public string SourcePath { get; set; }
    public string DestinationPath { get; set; }

    public CopyUpdaterTask(string sourcePath, string destinationPath)
    {
      this.SourcePath = $"{sourcePath.TrimEnd('\\')}\\{Program.AppExecutableName}";
      // With destinationPath "D:\App\", the file lands in "D:\App\Scripts\Scripts
      // Panel\ZALVATIA\Updater\" under the executable's name.
      this.DestinationPath = $"{destinationPath.TrimEnd('\\')}\\Scripts\\Scripts Panel\\ZALVATIA\\Updater\\{Program.AppExecutableName}";
    }

    public override void DoWork()
    {
      try
      {
        this.OnProgressChanged(new TaskProgressEventArgs("Copying updater", $"Creating updater application directory [{this.DestinationPath}]", 30, false));
        if (!Directory.Exists(System.IO.Path.GetDirectoryName(this.DestinationPath)))
        {
          Directory.CreateDirectory(System.IO.Path.GetDirectoryName(this.DestinationPath));
        }
        this.OnProgressChanged(new TaskProgressEventArgs("Copying updater", "Directory created", 70, true));
      }
      catch (Exception ex)
      {
        this.OnProgressChanged(new TaskProgressEventArgs("Copying updater", $"Failed to create updater directory, error: [{ex.Message}]", 70, false));
      }

      try
      {
        this.OnProgressChanged(new TaskProgressEventArgs("Copying updater", $"Copying {this.SourcePath}", 70, false));
        File.Copy(this.SourcePath, this.DestinationPath, true);
        this.OnCompleted(new TaskProgressEventArgs("Copying updater", "Finished.", 100, true));
      }
      catch (Exception ex)
      {
        this.OnCompleted(new TaskProgressEventArgs("Copying updater", $"Failed to copy {this.SourcePath}, error: [{ex.Message}]", 100, false));
      }

    }
  }
}
