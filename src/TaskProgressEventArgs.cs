/*
 * Carries one report from a task: a headline, a message, a percent and a success flag. TaskBase's
 * events pass it typed as plain EventArgs, so listeners cast it back.
 */
using System;

namespace InDesignPluginInstaller
{
  /// <summary>
  /// What a task reports through ProgressChanged and Complete.
  /// </summary>
  public class TaskProgressEventArgs : EventArgs
  {
    public string Headline { get; set; }
    public string Message { get; set; }
    public int Percent { get; set; }
    public bool Successful { get; set; }

    public TaskProgressEventArgs(string headline, string message, int percent, bool successful)
    {
      this.Headline = headline;
      this.Message = message;
      this.Percent = percent;
      this.Successful = successful;
    }
  }
}
