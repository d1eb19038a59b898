/*
 * Downloads one URL to a file over HTTP in 40 KB reads, reporting progress and the outcome through
 * events. Download first asks GetFileSize for a HEAD size, which is used only in messages. It then
 * reads the GET response chunk by chunk and writes each chunk to the file, resuming with a range
 * request after read errors. It runs synchronously, and CancellationPending is polled before every
 * read. After the loop, DownloadCompleted reports the download as canceled, interrupted below 100
 * percent, or downloaded.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;

namespace InDesignPluginInstaller
{
  public class FileDownloader
  {
    /// <summary>
    /// One buffer is used per read, and the speed figure also assumes that each read filled a whole
    /// buffer.
    /// </summary>
    public const int ChunkSize = 1024 * 40; // 40 KB chunks
    public enum DownloadStateE
    {
      Downloaded,
      Canceled
    }
    public event DownloadProgressEventHandler DownloadProgress;

    // Need to declare a delegate that will be used with the event argument
    public delegate void DownloadProgressEventHandler(string message, short percent, double currentSpeed);

    public event DownloadCompletedEventHandler DownloadCompleted;

    public delegate void DownloadCompletedEventHandler(string message, DownloadStateE downloadState);

    private string url;

    public bool CancellationPending { get; set; }
    public string DestinationPath { get; set; }
    /// <summary>
    /// The setter encodes spaces as %20, but the constructor writes the field directly, so only
    /// later assignments are encoded.
    /// </summary>
    public string Url
    {
      get
      {
        return url;
      }
      set
      {
        url = value.Replace(" ", "%20");
      }
    }

    public FileDownloader(string url, string destinationPath)
    {
      this.url = url;
      this.DestinationPath = destinationPath;
    }

    /// <summary>
    /// Returns the Content-Length of a HEAD response, or 0 when the header is missing or unparsable
    /// or the request fails with a WebException; other exceptions reach the caller.
    /// </summary>
    public long GetFileSize(string url)
    {
      long size = 0;
      try
      {
        HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url);
        req.Method = "HEAD";
        using (WebResponse response = req.GetResponse())
        {
          if (long.TryParse(response.Headers.Get("Content-Length"), out size))
          {
            return size;
          }
        }
      }
      catch (WebException e)
      {
        Tools.OutputToConsole(TraceEventType.Warning,$"GetFileSize not supported [{e.Message}].");
      }

      return 0;
    }

    public void Download()
    {
      FileStream fileStream;
      long progressStep = 0, fileLength = 0, totalRead = 0, bytesDownloaded = 0;
      var sw = new Stopwatch();
      double currentSpeed = 0;
      int bytesRead = 0, retries = 0, maxRetries = 10;
      // The non-short-circuit | evaluates both checks, and either value being empty throws before
      // any request is made.
      if (string.IsNullOrEmpty(Url) | string.IsNullOrEmpty(DestinationPath))
        throw new ArgumentException("Url cannot be null");
      long fileSize = GetFileSize(Url);
      HttpWebRequest req;
      try
      {
        req = (HttpWebRequest)HttpWebRequest.Create(Url);
      }
      catch (Exception ex)
      {
        Tools.OutputToConsole(TraceEventType.Critical, $"Failed to get response stream [{ex.Message}].");
          
        throw;
      }
      HttpWebResponse res = (HttpWebResponse)req.GetResponse();
      // The GET response length is the base for all percentages, so they are measured against it
      // and not against the HEAD size.
      fileLength = res.ContentLength;

      try
      {
        Tools.OutputToConsole(TraceEventType.Information, $"Downloading to: [{DestinationPath}].");
        fileStream = new FileStream(DestinationPath, FileMode.Create);

      }
      catch (Exception ex)
      {
        Tools.OutputToConsole(TraceEventType.Critical, $"Failed to create file stream [{ex.Message}].");
        res.Close();
        // Nothing has been read yet, so this reports 0 percent before the exception is rethrown.
        DownloadCompleted($@"Download was interrupted at {totalRead} %.", DownloadStateE.Canceled);
        throw;
      }

      while (true)
      {
        if (CancellationPending)
        {
          break;
        }

        sw.Start();
        byte[] downBuffer = new byte[ChunkSize];
        try
        {
          // Try to read the data
          bytesRead = res.GetResponseStream().Read(downBuffer, 0, ChunkSize);
          // The running byte total feeds an integer percent of fileLength; for example, 204800 of
          // 409600 bytes gives 50.
          bytesDownloaded += bytesRead;

          // Calculate current percent and downloaded size
          totalRead = bytesDownloaded * 100 / fileLength;

          if (bytesRead > 0) // If stream is at end, Read() will return 0
          {
            try
            {
              fileStream.Write(downBuffer, 0, bytesRead);
            }
            catch 
            {
              Tools.OutputToConsole(TraceEventType.Warning, $"Failed to write buffer [{DestinationPath}].");
              // The file ends before this chunk, so the download stops and is reported as
              // interrupted at the share that was written.
              totalRead = (bytesDownloaded - bytesRead) * 100 / fileLength;
              break;
            }
            // Calculates download speed
            progressStep++;
            // The stopwatch runs across reads and is reset after every fifth one, so the speed
            // covers the last five chunks.
            if (progressStep >= 5)
            {
              long timeSpan = sw.ElapsedMilliseconds;
              if (timeSpan <= 0)
                timeSpan = 1;
              // Speed is five chunks divided by their time, e.g. 5 * 40960 bytes in 2000 ms =
              // 102400 bytes/sec.
              currentSpeed = ChunkSize * progressStep * 1000.0 / timeSpan;

              sw.Reset();
              progressStep = 0;
            }
            string message = "";
            if (fileSize > 0)
            {
              message = $"Downloaded {totalRead}% of total file size {fileSize / 1024 / 1024} MB.";
            }
            else
            {
              message = $"Dowloaded {bytesDownloaded / 1024} KB.";
            }

            // Progress fires only when the percent is a multiple of 10, and fires again for each
            // read while it stays there; 45 percent raises nothing.
            if (totalRead % 10 == 0)
            {
              DownloadProgress?.Invoke(message, (short)totalRead, currentSpeed);
            }

          }
          else
          {
            Tools.OutputToConsole(TraceEventType.Warning, "Received 0 bytes on stream.");

            // The stream has ended; short of 100% the download is reported as interrupted below.
            break;
          }
        }
        catch (Exception ex)
        {
          // retries is never reset, so the limit of 10 covers all disconnects of one download.
          if (retries < maxRetries)
          {
            retries++;

            Tools.OutputToConsole(TraceEventType.Warning, $"Download was disconnected [{ex.Message}]. trying to resume...");

            req = (HttpWebRequest)HttpWebRequest.Create(Url);
            // Resumes from the byte count already received.
            req.AddRange(bytesDownloaded);

            // A failure after reaching 100 percent ends the loop instead of requesting an empty
            // range.
            if (totalRead >= 100)
              break;

            res.Close();
            res = (HttpWebResponse)req.GetResponse();
          }
          else
          {
            Tools.OutputToConsole(TraceEventType.Warning, $"Retried to resume downloading {maxRetries} times.");
            break;
          }
        }
      }

      // Clear all and close the file properly
      res.GetResponseStream().Close();
      fileStream.Close();

      // Cancellation deletes the partial file; a failed delete is only logged, and the canceled
      // event still fires.
      if (CancellationPending)
      {
        if (File.Exists(DestinationPath))
        {
          try
          {
            File.Delete(DestinationPath);
          }
          catch (Exception ex)
          {
            Tools.OutputToConsole(TraceEventType.Warning, $"Failed to delete {DestinationPath} [{ex.Message}].");

          }
        }
        DownloadCompleted($"Download canceled by user", DownloadStateE.Canceled);
        return;
      }

      // A stream that ended early or a failed write stops here, and the event reports the percent
      // reached.
      if (totalRead < 100)
      {
        DownloadCompleted($"Download was interrupted at {totalRead} %.", DownloadStateE.Canceled);
        return;
      }

      // Fire Download completed event              
      DownloadCompleted?.Invoke("Download completed", DownloadStateE.Downloaded);
    }
  }
}
