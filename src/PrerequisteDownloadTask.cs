/*
 * Declares two result types: one for comparing an actual version with an expected version, and one
 * for the outcome of a run. The outer class has no members of its own.
 */
using System;

namespace InDesignPluginInstaller
{
  public class PrerequisteDownloadTask
  {
    public class VersionComparisonResult
    {
      public bool BothValuesAreVersions { get; set; }
      public bool ActualIsGreaterOrEqualThanExpected { get; set; }
      public string ErrorMessage { get; set; }

      public VersionComparisonResult()
      {
      }

      public VersionComparisonResult(bool bothValuesAreVersions, bool actualIsGreaterOrEqualThanExpected, string errorMessage)
      {
        this.BothValuesAreVersions = bothValuesAreVersions;
        this.ActualIsGreaterOrEqualThanExpected = actualIsGreaterOrEqualThanExpected;
        this.ErrorMessage = errorMessage;
      }

      /// <summary>
      /// Leaves ErrorMessage null.
      /// </summary>
      public VersionComparisonResult(bool bothValuesAreVersions, bool actualIsGreaterOrEqualThanExpected)
      {
        this.BothValuesAreVersions = bothValuesAreVersions;
        this.ActualIsGreaterOrEqualThanExpected = actualIsGreaterOrEqualThanExpected;
      }
    }

    public class ExecutionResult
    {
      public DateTime StartedAt { get; set; }
      public StateE State { get; set; }
      public string Message { get; set; }
      public string Output { get; set; }
      public int ExitCode { get; set; }

      /// <summary>
      /// Sets state and message together, so ToString shows a matching pair such as "Failed:
      /// timeout".
      /// </summary>
      public void SetState(StateE s, string m)
      {
        this.State = s;
        this.Message = m;
      }
      public override string ToString()
      {
        return $"{State}: {Message}";
      }

      public enum StateE
      {
        /// <summary>
        /// Idle is the zero value, so a new ExecutionResult starts in Idle.
        /// </summary>
        Idle,
        Progress,
        Failed,
        Warning,
        Success,
        Canceld,
        Skipped
      }
    }


  }
}
