using System;
using System.Diagnostics;
using System.IO;

namespace InDesignPluginInstaller
{
  /// <summary>
  /// Logging, counting helpers and the state that the installer's steps share.
  /// </summary>
  public static class Tools
  {
    public static string AdobeInDesignInstallPath { get; set; }

    /// <summary>
    /// "Installation" until a step finds the plugin already there and sets "Update".
    /// </summary>
    public static string InstallationOrUpdate { get; set; } = "Installation";

    public static void OutputToConsole(TraceEventType level, string message)
    {
      Console.WriteLine($"{level}: {message}");
    }

    public static int CountFiles(string dir)
    {
      return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Length;
    }

    public static int GetPercent(int total, int done)
    {
      if (total <= 0)
      {
        return 100;
      }
      return Math.Max(0, Math.Min(100, done * 100 / total));
    }

    public static string CutString(string text, int max)
    {
      if (text == null || text.Length <= max)
      {
        return text;
      }
      return text.Substring(0, max);
    }
  }
}
