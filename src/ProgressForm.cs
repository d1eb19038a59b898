/*
 * Drives a borderless progress window that, once shown, runs either a product removal or a chain
 * of install steps. Each step runs as a task on a thread-pool thread, and the step's Complete
 * handler starts the next one: find the host folder, patch the plugin path, extract, copy files,
 * copy the updater, patch product details, then a final dialog. Events from tasks can arrive off
 * the UI thread, so every screen update goes through UpdateProgressbar, which marshals onto it.
 * The shared InstallInfo changes along the chain, with TargetDir filled in before later steps read
 * it. Success, cancel and removal end the process with Environment.Exit(0), while a failed install
 * step usually returns and leaves its message on screen.
 */
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;

namespace InDesignPluginInstaller
{
    using System;
    using System.Windows.Forms;
    using System.Threading.Tasks;
    using System.Security.Principal;
    using System.Drawing;

    public partial class ProgressForm : Form
    {
        /// <summary>
        /// This object is shared by every step; FindAdobeInDesignPath_Complete writes TargetDir,
        /// and CopyExtractedFiles and PatchProductDetailsTask read it later.
        /// </summary>
        public InstallInfo Info { get; set; }

        /// <summary>
        /// Signature used by UpdateProgressbar to re-post itself through BeginInvoke.
        /// </summary>
        private delegate void ProgressbarUpdateDelegate(int value, string headline, string message);

        /// <summary>
        /// Used only in ProgressForm_Load, to send a single message to the progress bar's window
        /// handle.
        /// </summary>
        [DllImport("User32.dll")]
        static extern bool SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        /// <summary>
        /// CreateParams adds this window style, so the borderless window can still be minimized.
        /// </summary>
        private const int WS_MINIMIZEBOX = 0x20000;
        /// <summary>
        /// CreateParams adds this class style, so the window receives double-click messages.
        /// </summary>
        private const int CS_DBLCLKS = 0x8;

        /// <summary>
        /// When called from a worker thread, BeginInvoke queues the same call onto the UI thread
        /// and returns at once without waiting. The progress bar keeps its default range of 0 to
        /// 100, so any other value makes the assignment throw ArgumentOutOfRangeException on the UI
        /// thread.
        /// </summary>
        private void UpdateProgressbar(int value, string headline, string message)
        {
            if (progressBar1.InvokeRequired)
            {
                this.BeginInvoke(new ProgressbarUpdateDelegate(UpdateProgressbar), new object[] { value, headline, message });
            }
            else
            {
                progressBar1.Value = value;
                lblHeadline.Text = headline;
                lblSubHeadline.Text = Tools.CutString(message, 100);
            }
        }

        /// <summary>
        /// The cast requires that tasks raise TaskProgressEventArgs; any other EventArgs type
        /// throws InvalidCastException.
        /// </summary>
        private void ProgressChanged(object sender, EventArgs e)
        {
            TaskProgressEventArgs ex = (TaskProgressEventArgs)e;
            Tools.OutputToConsole(TraceEventType.Verbose, ex.Message);
            UpdateProgress(ex.Headline, ex.Message, ex.Percent);
        }

        public ProgressForm(InstallInfo info)
        {
            Info = info;
            InitializeComponent();
        }

        /// <summary>
        /// Shown fires after the window is first displayed, so the progress UI is visible before
        /// any work starts.
        /// </summary>
        private void ProgressForm_Shown(object sender, EventArgs e)
        {
            // A ProductCodeToDelete, taken from the /delete switch written in the uninstall
            // string, selects removal, even an empty one. Otherwise the install chain runs.
            if (Info.ProductCodeToDelete != null)
            {
                DeleteProduct();
            }
            else
            {
                WarnIfAdobeInDesignIsRunning();
                FindAdobeInDesignPath();
            }
        }

        /// <summary>
        /// The process exits with code 0 after removal, whether or not it succeeded.
        /// </summary>
        private void DeleteProduct_Complete(object sender, EventArgs e)
        {
            TaskProgressEventArgs ex = (TaskProgressEventArgs)e;
            if (!ex.Successful)
            {
                Tools.OutputToConsole(TraceEventType.Warning, ex.Message);
                UpdateProgress(ex.Headline, ex.Message, 100);
            }

            Tools.OutputToConsole(TraceEventType.Information, ex.Message);
            UpdateProgress(ex.Headline, ex.Message, 100);
            Environment.Exit(0);
        }

        /// <summary>
        /// GetProcessesByName expects a name without an extension, so "InDesign.exe" is searched as
        /// "InDesign". Answering No exits the process; Yes, or no matching process, lets the
        /// install continue.
        /// </summary>
        public static void WarnIfAdobeInDesignIsRunning(string processName = "InDesign.exe")
        {
            var searchTerm = System.IO.Path.GetFileNameWithoutExtension(processName);

            var allProcs = Process.GetProcessesByName(searchTerm);

            if (allProcs.Length != 0)
            {
                var result = MessageBox.Show("Adobe InDesign is running. Please close Adobe InDesign before updating the plugin. Do you want to continue?", "Adobe InDesign is running", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (result == DialogResult.No)
                {
                    Environment.Exit(0);
                }
            }
        }

        private void FindAdobeInDesignPath_Complete(object sender, EventArgs e)
        {
            TaskProgressEventArgs ex = (TaskProgressEventArgs)e;

            // A failed search stops the chain, as no folder was found to take TargetDir from.
            if (!ex.Successful)
            {
                Tools.OutputToConsole(TraceEventType.Warning, ex.Message);
                UpdateProgress(ex.Headline, ex.Message, 100);
                return;
            }

            // Info.TargetDir is copied from Tools.AdobeInDesignInstallPath here, and every later
            // step that reads TargetDir depends on this assignment coming first.
            Info.TargetDir = Tools.AdobeInDesignInstallPath;

            Tools.OutputToConsole(TraceEventType.Information, ex.Message + $"[TargetDir: {Info.TargetDir}]");
            UpdateProgress(ex.Headline, ex.Message, 100);

            PatchPluginPath();
        }

        private void PatchPluginPath_Complete(object sender, EventArgs e)
        {
            TaskProgressEventArgs ex = (TaskProgressEventArgs)e;

            if (!ex.Successful)
            {
                Tools.OutputToConsole(TraceEventType.Warning, ex.Message);
                UpdateProgress(ex.Headline, ex.Message, 100);
            }

            Tools.OutputToConsole(TraceEventType.Information, ex.Message);
            UpdateProgress(ex.Headline, ex.Message, 100);

            ExtractFiles();
        }

        /// <summary>
        /// On success this hands over to ExtractFiles, the same step that follows PatchPluginPath.
        /// </summary>
        private void DownloadPackage_Complete(object sender, EventArgs e)
        {
            TaskProgressEventArgs ex = (TaskProgressEventArgs)e;

            if (!ex.Successful)
            {
                Tools.OutputToConsole(TraceEventType.Warning, ex.Message);
                UpdateProgress(ex.Headline, ex.Message, 100);
                return;
            }

            Tools.OutputToConsole(TraceEventType.Information, ex.Message);
            UpdateProgress(ex.Headline, ex.Message, 100);

            ExtractFiles();
        }

        private void ExtractFiles_Complete(object sender, EventArgs e)
        {
            TaskProgressEventArgs ex = (TaskProgressEventArgs)e;
            if (!ex.Successful)
            {
                Tools.OutputToConsole(TraceEventType.Warning, ex.Message);
                UpdateProgress(ex.Headline, ex.Message, 100);
                return;
            }
            Tools.OutputToConsole(TraceEventType.Information, ex.Message);
            UpdateProgress(ex.Headline, ex.Message, 100);

            CopyExtractedFiles();
        }

        private void CopyExtractedFiles_Complete(object sender, EventArgs e)
        {
            TaskProgressEventArgs ex = (TaskProgressEventArgs)e;

            if (!ex.Successful)
            {
                Tools.OutputToConsole(TraceEventType.Warning, ex.Message);
                UpdateProgress(ex.Headline, ex.Message, 100);
                return;
            }

            Tools.OutputToConsole(TraceEventType.Information, ex.Message);
            UpdateProgress(ex.Headline, ex.Message, 100);

            CopyUpdater();
        }

        private void CopyUpdater_Complete(object sender, EventArgs e)
        {
            TaskProgressEventArgs ex = (TaskProgressEventArgs)e;

            if (!ex.Successful)
            {
                Tools.OutputToConsole(TraceEventType.Warning, ex.Message);
                UpdateProgress(ex.Headline, ex.Message, 100);
                return;
            }

            Tools.OutputToConsole(TraceEventType.Information, ex.Message);
            UpdateProgress(ex.Headline, ex.Message, 100);

            PatchProductVersion();
        }

        private void PatchProductVersion_Complete(object sender, EventArgs e)
        {
            TaskProgressEventArgs ex = (TaskProgressEventArgs)e;

            if (!ex.Successful)
            {
                Tools.OutputToConsole(TraceEventType.Warning, ex.Message);
                UpdateProgress(ex.Headline, ex.Message, 100);
                return;
            }

            // The package type is prefixed to the log line so the record shows which package was
            // registered.
            Tools.OutputToConsole(TraceEventType.Information, $"{Info.PackageType} {ex.Message}");
            UpdateProgress(ex.Headline, ex.Message, 100);

            Finished();
        }

        /// <summary>
        /// The message is chosen by exact comparison with "Installation" or "Update"; any other
        /// value, including null, gets the generic text. The process exits once the dialog is
        /// dismissed.
        /// </summary>
        private void Finished()
        {
            if(Tools.InstallationOrUpdate == "Installation")
                MessageBox.Show("Finished installation of the plugin.", "Finished", MessageBoxButtons.OK, MessageBoxIcon.Information);
            else if (Tools.InstallationOrUpdate == "Update")
                MessageBox.Show("Finished update of the plugin.", "Finished", MessageBoxButtons.OK, MessageBoxIcon.Information);
            else
                MessageBox.Show("Finished execution of the plugin installer.", "Finished", MessageBoxButtons.OK, MessageBoxIcon.Information);

            Environment.Exit(0);
        }

        /// <summary>
        /// Every step method follows the same pattern: it starts a thread-pool task, subscribes the
        /// handlers, runs DoWork and unsubscribes after DoWork returns. The Task returned by
        /// StartNew is not kept, so an exception escaping DoWork is not surfaced here.
        /// </summary>
        private void FindAdobeInDesignPath()
        {
            var factory = new TaskFactory();
            factory.StartNew(() =>
            {
                var task = new FindAdobeInDesignPathTask();
                task.ProgressChanged += ProgressChanged;
                task.Complete += FindAdobeInDesignPath_Complete;
                task.DoWork();
                task.ProgressChanged -= ProgressChanged;
                task.Complete -= FindAdobeInDesignPath_Complete;
            });
        }

        private void PatchPluginPath()
        {
            var factory = new TaskFactory();
            factory.StartNew(() =>
            {
                // This passes Tools.AdobeInDesignInstallPath, the same value that was copied into
                // Info.TargetDir.
                var task = new PatchPluginPathTask(Tools.AdobeInDesignInstallPath);
                task.ProgressChanged += ProgressChanged;
                task.Complete += PatchPluginPath_Complete;
                task.DoWork();
                task.ProgressChanged -= ProgressChanged;
                task.Complete -= PatchPluginPath_Complete;
            });
        }

        private void DeleteProduct()
        {
            var factory = new TaskFactory();
            factory.StartNew(() =>
            {
                // For removal, InDesign's folder is looked up as the install's path search does.
                var task = new DeleteProductTask(Info.ProductCodeToDelete, new FindAdobeInDesignPathTask().GetInstallationDirectory());
                task.ProgressChanged += ProgressChanged;
                task.Complete += DeleteProduct_Complete;
                task.DoWork();
                task.ProgressChanged -= ProgressChanged;
                task.Complete -= DeleteProduct_Complete;
            });
        }

        private void PatchProductVersion()
        {
            var factory = new TaskFactory();
            factory.StartNew(() =>
            {
                // The task is built only at this point so that its constructor derives its paths
                // from the TargetDir set earlier in the chain.
                var task = new PatchProductDetailsTask(Info);
                task.ProgressChanged += ProgressChanged;
                task.Complete += PatchProductVersion_Complete;
                task.DoWork();
                task.ProgressChanged -= ProgressChanged;
                task.Complete -= PatchProductVersion_Complete;
            });
        }

        private void ExtractFiles()
        {
            var factory = new TaskFactory();
            factory.StartNew(() =>
            {
                Tools.OutputToConsole(TraceEventType.Information, $"Extracting [{Info.PackagePathAndFilename}] to [{Info.PackageTempPath}].");
                // The package type is passed to the task as its enum member name.
                var task = new ExtractFileTask(Info.PackagePathAndFilename, Info.PackageTempPath, Info.PackageType.ToString());
                task.ProgressChanged += ProgressChanged;
                task.Complete += ExtractFiles_Complete;
                task.DoWork();
                task.ProgressChanged -= ProgressChanged;
                task.Complete -= ExtractFiles_Complete;
            });
        }

        private void CopyUpdater()
        {
            var factory = new TaskFactory();
            factory.StartNew(() =>
            {
                // Copies from the running program's folder (Program.AppPath) into the host folder.
                var task = new CopyUpdaterTask(Program.AppPath, Tools.AdobeInDesignInstallPath);
                task.ProgressChanged += ProgressChanged;
                task.Complete += CopyUpdater_Complete;
                task.DoWork();
                task.ProgressChanged -= ProgressChanged;
                task.Complete -= CopyUpdater_Complete;
            });
        }

        private void CopyExtractedFiles()
        {
            Tools.OutputToConsole(TraceEventType.Verbose, $"Copying new files --> {Info.TargetDir}");

            var factory = new TaskFactory();
            factory.StartNew(() =>
            {
                // The object initializer sets PackageFilename after the constructor has run.
                var task = new CopyFilesTask(Info.PackageTempPath, Info.TargetDir, Info.PackageType.ToString())
                {
                    PackageFilename = Info.PackagePathAndFilename
                };
                task.ProgressChanged += ProgressChanged;
                task.Complete += CopyExtractedFiles_Complete;
                task.DoWork();
                task.ProgressChanged -= ProgressChanged;
                task.Complete -= CopyExtractedFiles_Complete;
            });
        }

        private void DownloadPackage()
        {
            var factory = new TaskFactory();
            factory.StartNew(() =>
            {
                var task = new PackageDownloadTask(Info.PackageTempPath, Info.PackagePathAndFilename, Info.DownloadUrl, Info.PackageType.ToString());
                task.ProgressChanged += ProgressChanged;
                task.Complete += DownloadPackage_Complete;
                task.DoWork();
                task.ProgressChanged -= ProgressChanged;
                task.Complete -= DownloadPackage_Complete;

                // When the download task reports a local package with a non-empty path, that path
                // replaces Info.PackagePathAndFilename.
                if (task.IsPackageLocallyAvailable && task.LocalPackagePathAndFilename != "")
                {
                    Info.PackagePathAndFilename = task.LocalPackagePathAndFilename;
                }
            });
        }

        private void UpdateProgress(string headline, string message, int percent)
        {
            UpdateProgressbar(percent, headline, message);
        }

        /// <summary>
        /// Sends message 1040 with wParam 3 to the progress bar, then wires up the mouse handlers
        /// that let the borderless window be dragged.
        /// </summary>
        private void ProgressForm_Load(object sender, EventArgs e)
        {
            this.Invoke(new MethodInvoker(delegate
            {
                SendMessage(progressBar1.Handle, 1040, 3, 0);
            }));
            this.MouseDown += this.ProgressForm_MouseDown;
            this.MouseMove += this.ProgressForm_MouseMove;
            this.MouseUp += this.ProgressForm_MouseUp;
        }

        /// <summary>
        /// Ends the process at once with code 0, without waiting for any running task.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            Environment.Exit(0);
        }

        #region Dragging and minimizing the borderless form

        /// <summary>
        /// Point.Empty, which is (0,0), means no drag is in progress; a press exactly at client
        /// point (0,0) therefore starts no drag.
        /// </summary>
        public Point downPoint = Point.Empty;

        private void ProgressForm_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            downPoint = new Point(e.X, e.Y);
        }

        private void ProgressForm_MouseMove(object sender, MouseEventArgs e)
        {
            if (downPoint == Point.Empty) return;
            // The window moves by the cursor's offset from the press point. A press at (10,5)
            // followed by a move to (14,8) shifts the window by (4,3), which brings the cursor
            // back to (10,5) in client coordinates.
            this.Location = new Point(
                this.Left + e.X - downPoint.X,
                this.Top + e.Y - downPoint.Y
            );
        }

        private void ProgressForm_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            // Clearing the press point ends the drag, so later mouse moves no longer move the
            // window.
            downPoint = Point.Empty;
        }

        public void MinimizeTheForm(object sender, EventArgs e)
        {
            base.WindowState = FormWindowState.Minimized;
        }

        /// <summary>
        /// Windows Forms reads this when the window handle is created, so both flags are added on
        /// top of the base style.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams param = base.CreateParams;
                param.Style = param.Style | WS_MINIMIZEBOX;     // Turns on WS_MINIMIZEBOX
                param.ClassStyle = param.ClassStyle | CS_DBLCLKS;   // Turns on CS_DBLCLKS
                return param;
            }
        }


        #endregion
    }
}
