/*
 * Unpacks the plugin payload embedded in the assembly into a folder named after the package type.
 * DoWork writes the resource to PluginPayload.zip inside that folder, then reopens it.
 * ExtractDirectory writes each entry beneath the folder, overwriting existing files and raising
 * progress per entry before one completion event. The zip file itself stays in the folder beside
 * the extracted content.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;

namespace InDesignPluginInstaller
{
  public class ExtractFileTask : TaskBase
  {
    public string Source { get; set; }
    public string DestinationDirectory { get; set; }
    public string PackageType { get; set; }
    public ExtractFileTask(string sourceFile, string destinationDirectory, string packageType)
    {
      this.Source = sourceFile;
      this.DestinationDirectory = $"{destinationDirectory.TrimEnd('\\')}\\{packageType}";
      this.PackageType = packageType;
    }

    public override void DoWork()
    {
      Assembly assembly = Assembly.GetExecutingAssembly();

      using (Stream resFilestream = assembly.GetManifestResourceStream("InDesignPluginInstaller.PluginPayload.PluginPayload.zip"))
      {
        Directory.CreateDirectory(this.DestinationDirectory);
        using (FileStream fileStream = new FileStream($"{this.DestinationDirectory}\\PluginPayload.zip", FileMode.Create, FileAccess.Write))
        {
          resFilestream.CopyTo(fileStream);
        }
      }
      using (FileStream fileStream = new FileStream($"{this.DestinationDirectory}\\PluginPayload.zip", FileMode.Open))
      {
        // Extraction errors are not caught here and leave DoWork as exceptions.
        this.ExtractDirectory(new ZipArchive(fileStream), this.DestinationDirectory);
      }
    }

    private void ExtractDirectory(ZipArchive source, string destination)
    {
      string rootDirectory = Directory.CreateDirectory(destination).FullName;
      int extracted = 0;
      foreach (ZipArchiveEntry file in source.Entries)
      {
        extracted++;
        string completeFileName = Path.GetFullPath(Path.Combine(rootDirectory, file.FullName));
        // Each entry must resolve inside the root. For example, an entry "..\a.txt" under
        // "C:\X\Pkg" resolves to "C:\X\a.txt", fails the prefix test and stops extraction with an
        // IOException.
        if (!completeFileName.StartsWith(rootDirectory, StringComparison.OrdinalIgnoreCase))
          throw new IOException("File is extracting to outside of the folder specified.");

        this.OnProgressChanged(new TaskProgressEventArgs($"Extracting {this.PackageType} files", "Extracting " + file.FullName, Tools.GetPercent(source.Entries.Count, extracted), false));
        // Entry names ending in a separator have no file name and become empty folders; for files,
        // the parent folder is created first.
        if (Path.GetFileName(completeFileName).Length == 0)
        {
          Directory.CreateDirectory(completeFileName);
        }
        else
        {
          Directory.CreateDirectory(Path.GetDirectoryName(completeFileName));
          file.ExtractToFile(completeFileName, true);
        }
      }
      this.OnCompleted(new TaskProgressEventArgs("Exctracting files", "Finished.", 100, true));
    }

  }
}
