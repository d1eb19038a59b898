using System;

namespace InDesignPluginInstaller
{
  /// <summary>
  /// One step of the installer: DoWork runs it, ProgressChanged and Complete report on it.
  /// </summary>
  public abstract class TaskBase
  {
    public event EventHandler ProgressChanged;
    public event EventHandler Complete;

    public string TaskId { get; } = Guid.NewGuid().ToString();

    public abstract void DoWork();

    protected void OnProgressChanged(TaskProgressEventArgs e)
    {
      this.ProgressChanged?.Invoke(this, e);
    }

    protected void OnCompleted(TaskProgressEventArgs e)
    {
      this.Complete?.Invoke(this, e);
    }
  }
}
