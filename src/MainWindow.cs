/*
 * Drives the window. At startup it looks for the game install in default folders and the uninstall
 * registry; as the directory text changes, it reads launcher.settings to enable the live and test
 * download buttons. A button click creates a DownloadManager and runs downloadWorker, whose DoWork
 * probes for patches, checks free disk space, prepares one folder per step and fills
 * _DownloadQueue. A WebClient drains the queue one file at a time, and each completion retries,
 * skips or advances. _Downloader doubles as a busy flag, and the UI helpers marshal updates onto
 * the UI thread with Invoke.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Taskbar;

namespace SWTOR_Predownloader
{
    public partial class MainWindow : Form
    {
        /// <summary>
        /// The manager for the current run; each download button click replaces it.
        /// </summary>
        protected DownloadManager _DownloadManager;
        /// <summary>
        /// Pending downloads as pairs of source URI and destination file path. Index 0 is the file
        /// currently downloading, and it is removed only when that file finishes or is skipped.
        /// </summary>
        protected List<KeyValuePair<Uri, string>> _DownloadQueue;
        /// <summary>
        /// Non-null while queued downloads are in progress; OnDownloadThreadDone checks it to tell
        /// whether the run is still going.
        /// </summary>
        protected WebClient _Downloader;
        /// <summary>
        /// Byte count at the last label update; together with LastUpdate it throttles updates and
        /// gives the speed.
        /// </summary>
        protected long LastBytesReceived;
        /// <summary>
        /// Failed attempts for the file at the head of the queue; reset whenever the queue moves
        /// on.
        /// </summary>
        protected int _RetryCount;
        private DateTime LastUpdate;

        public MainWindow()
        {
            InitializeComponent();

            // FindSWTOR returns an empty string when nothing is found, which leaves the box empty
            // and the buttons disabled.
            string swtorPath = FindSWTOR();
            if(swtorPath.Length > 0)
            {
                directoryText.Text = swtorPath;
            }
        }

        /// <summary>
        /// Scans the uninstall entries under regPath for the game's display name and takes the
        /// install root from that entry's Readme value. The root is whatever comes before readmes\,
        /// so a Readme of D:\Game\readmes\readme.txt gives D:\Game\ with its trailing backslash.
        /// The root is accepted only if launcher.settings exists there; a missing key or no
        /// qualifying entry gives an empty string.
        /// </summary>
        private string FindSWTORInstallationFromReg(string regPath)
        {
            
            using (RegistryKey parent = Registry.LocalMachine.OpenSubKey(regPath))
            {
                if (parent == null)
                {
                    return string.Empty;
                }

                string[] names = parent.GetSubKeyNames();
                foreach (string name in names)
                {
                    using (RegistryKey key = parent.OpenSubKey(name))
                    {
                        // Subkeys without a string DisplayName yield null and simply don't match.
                        var displayName = key.GetValue("DisplayName") as string;
                        if(displayName == "Star Wars: The Old Republic")
                        {
                            string fullPath = key.GetValue("Readme") as string;
                            if(fullPath != null && fullPath.Length > 0)
                            {
                                string[] splitPath = fullPath.Split(new string[] { "readmes\\" }, StringSplitOptions.None);
                                if(splitPath.Length > 1)
                                {
                                    if(File.Exists(splitPath[0] + "launcher.settings"))
                                    {
                                        return splitPath[0];
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Checks two fixed default install folders first, then the Wow6432Node uninstall key, then
        /// the regular one. It returns the first hit ending in a backslash, or an empty string.
        /// </summary>
        private string FindSWTOR()
        {
            if(File.Exists("C:\\Program Files (x86)\\Electronic Arts\\BioWare\\Star Wars - The Old Republic\\launcher.settings"))
            {
                return "C:\\Program Files (x86)\\Electronic Arts\\BioWare\\Star Wars - The Old Republic\\";
            }

            if (File.Exists("C:\\Program Files\\Electronic Arts\\BioWare\\Star Wars - The Old Republic\\launcher.settings"))
            {
                return "C:\\Program Files\\Electronic Arts\\BioWare\\Star Wars - The Old Republic\\";
            }

            // we've got a few registry locations to check
            // 1. Wow6432Node on a 64 bit installation
            string regPath = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
            string swtorPath;
            swtorPath = FindSWTORInstallationFromReg(regPath);
            if(swtorPath.Length > 0)
            {
                return swtorPath;
            }

            // 2. 32 bit installation
            regPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            return FindSWTORInstallationFromReg(regPath);
        }

        /// <summary>
        /// Used when the folder is missing or lacks launcher.settings: both download buttons are
        /// turned off and the cross icon is shown.
        /// </summary>
        private void DisableAll()
        {
            buttonLive.Enabled = false;
            buttonPTS.Enabled = false;
            browseButton.Image = SWTOR_Predownloader.Properties.Resources.cross_shield;
        }

        /// <summary>
        /// Re-validates on every edit and after each run; this is the only place the download
        /// buttons get enabled.
        /// </summary>
        private void directoryText_TextChanged(object sender, EventArgs e)
        {
            if (Directory.Exists(directoryText.Text))
            {
                string swtorDir = directoryText.Text;

                // The trailing backslash lets launcher.settings be appended directly.
                if (swtorDir.EndsWith("\\") == false)
                {
                    swtorDir = swtorDir + "\\";
                }

                if (File.Exists(swtorDir + "launcher.settings"))
                {
                    string launcherSettings = File.ReadAllText(swtorDir + "launcher.settings");
                    bool foundOne = false;

                    // The search text holds literal backslash-escaped quotes, so it matches the
                    // key/value pair as it is stored, escaped, inside the settings text. A match
                    // on the swtor key enables the live button.
                    if (launcherSettings.Contains("\\\"swtor\\\": \\\"SSN\\\""))
                    {
                        buttonLive.Enabled = true;
                        foundOne = true;
                    }
                    else
                    {
                        buttonLive.Enabled = false;
                    }

                    // Check for ptr
                    if (launcherSettings.Contains("\\\"publictest\\\": \\\"SSN\\\""))
                    {
                        // A match on the publictest key likewise enables the test-server button.
                        buttonPTS.Enabled = true;
                        foundOne = true;
                    }
                    else
                    {
                        buttonPTS.Enabled = false;
                    }

                    // With neither key present, the folder is a real install that can't be patched
                    // here. The cross icon and a console note are shown, and both buttons stay
                    // disabled.
                    if(foundOne)
                    {
                        browseButton.Image = SWTOR_Predownloader.Properties.Resources.tick_shield;
                    }
                    else
                    {
                        browseButton.Image = SWTOR_Predownloader.Properties.Resources.cross_shield;
                        Console.AppendText("\nOnly found a Bitraider installation. We can not pre-download patches for Bitraider");
                    }
                }
                else
                {
                    DisableAll();
                }
            }
            else
            {
                DisableAll();
            }
        }

        private void browseButton_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.Description = "Find SWTOR Installation";
            if(dlg.ShowDialog() == DialogResult.OK)
            {
                directoryText.Text = dlg.SelectedPath;
            }
        }

        private void Console_TextChanged(object sender, EventArgs e)
        {
            // Moving the caret to the end and scrolling keeps the newest console line visible.
            Console.SelectionStart = Console.Text.Length;
            Console.ScrollToCaret();
        }

        /// <summary>
        /// The taskbar shows indeterminate progress while patches are probed. The inputs stay
        /// disabled until OnDownloadThreadDone re-enables them. The PTS handler differs only in
        /// passing true.
        /// </summary>
        private void buttonLive_Click(object sender, EventArgs e)
        {
            if (TaskbarManager.IsPlatformSupported)
            {
                TaskbarManager.Instance.SetProgressState(TaskbarProgressBarState.Indeterminate);
            }
            _DownloadManager = new DownloadManager(false, directoryText.Text);
            buttonLive.Enabled = false;
            buttonPTS.Enabled = false;
            directoryText.Enabled = false;
            downloadWorker.RunWorkerAsync();
        }

        private void buttonPTS_Click(object sender, EventArgs e)
        {
            if (TaskbarManager.IsPlatformSupported)
            {
                TaskbarManager.Instance.SetProgressState(TaskbarProgressBarState.Indeterminate);
            }
            _DownloadManager = new DownloadManager(true, directoryText.Text);
            buttonLive.Enabled = false;
            buttonPTS.Enabled = false;
            directoryText.Enabled = false;
            downloadWorker.RunWorkerAsync();
        }

        

        /// <summary>
        /// Runs as downloadWorker's RunWorkerCompleted handler and again when the queue empties.
        /// While _Downloader is non-null, files started by DoWork are still downloading after the
        /// worker has ended, so the call is ignored; the queue-finished path calls it later.
        /// Exceptions thrown in DoWork reach here through arg.Error.
        /// </summary>
        private void OnDownloadThreadDone(object sender, RunWorkerCompletedEventArgs arg)
        {
            if (_Downloader == null)
            {
                if (this.InvokeRequired == true)
                {
                    // A call from the worker thread (DoWork's empty-queue path) re-enters on the
                    // UI thread.
                    this.Invoke((MethodInvoker)delegate () { OnDownloadThreadDone(sender, arg); });
                }
                else
                {
                    UpdateProgressPercentage(0);
                    if (arg != null && arg.Error != null)
                    {
                        AddStringToConsole("\n" + arg.Error.Message);
                    }

                    directoryText.Enabled = true;
                    // Re-running the text handler with null EventArgs sets the download buttons
                    // again from launcher.settings.
                    directoryText_TextChanged(this, null);

                    AddStringToConsole("\nDone.");
                }
            }
        }

        /// <summary>
        /// These helpers are called from the worker thread and from WebClient callbacks, so each
        /// re-invokes itself on its control's UI thread.
        /// </summary>
        public void AddStringToConsole(string str)
        {
            if (Console.InvokeRequired == true)
            {
                Console.Invoke((MethodInvoker)delegate () { AddStringToConsole(str); });
            }
            else
            {
                Console.AppendText(str);
            }
        }

        public void UpdateLabelText(string str)
        {
            if (downloadLabel.InvokeRequired == true)
            {
                downloadLabel.Invoke((MethodInvoker)delegate () { UpdateLabelText(str); });
            }
            else
            {
                downloadLabel.Text = str;
            }
        }

        public void UpdateProgressPercentage(int value)
        {
            if (downloadProgress.InvokeRequired == true)
            {
                downloadProgress.Invoke((MethodInvoker)delegate () { UpdateProgressPercentage(value); });
            }
            else
            {
                if (TaskbarManager.IsPlatformSupported)
                {
                    // Zero or less clears the taskbar indicator; any positive value shows normal
                    // progress out of 100.
                    if (value <= 0)
                    {
                        TaskbarManager.Instance.SetProgressState(TaskbarProgressBarState.NoProgress);
                    }
                    else
                    {
                        TaskbarManager.Instance.SetProgressState(TaskbarProgressBarState.Normal);
                    }
                    
                    TaskbarManager.Instance.SetProgressValue(value, 100);
                }
                downloadProgress.Value = value;
            }
        }

        /// <summary>
        /// Runs on the worker thread and only prepares and starts the downloads. The WebClient
        /// callbacks finish them after this method has returned.
        /// </summary>
        private void downloadWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (_DownloadManager.FindNewVersions() == 0)
            {
                AddStringToConsole("\nAll assets already up to date. No new patches available.");
            }
            else
            {
                long totalMB = 0;
                long totalBytes = 0;
                foreach(SwtorAsset asset in _DownloadManager.SwtorAssets)
                {
                    foreach(DownloadPart part in asset.AvailableDownloads)
                    {
                        // totalMB sums whole megabytes per part, so a 1.5 MB part adds 1.
                        // totalBytes is exact and is what the space check uses.
                        totalMB += (part.Size / 1024 / 1024);
                        totalBytes += part.Size;
                    }
                }
                
                // A root such as C:\ is compared with DriveInfo.Name. If no ready drive matches,
                // bytesAvailable stays 0 and the download is aborted as lacking space.
                string driveLetter = Path.GetPathRoot(directoryText.Text);
                long bytesAvailable = 0;
                foreach(DriveInfo drive in DriveInfo.GetDrives())
                {
                    if(string.Equals(drive.Name, driveLetter, StringComparison.OrdinalIgnoreCase) && drive.IsReady == true)
                    {
                        bytesAvailable = drive.AvailableFreeSpace; // the amount of free space available on the drive, in bytes
                    }
                }

                AddStringToConsole("\nHave to download " + totalMB + "MB");

                _Downloader = new WebClient();
                _Downloader.DownloadProgressChanged += new DownloadProgressChangedEventHandler(downloaderProgressChanged);
                _Downloader.DownloadFileCompleted += new AsyncCompletedEventHandler(downloaderFileFinished);
                
                _DownloadQueue = new List<KeyValuePair<Uri, string>>();
                
                // Free space must strictly exceed the total size of all parts; otherwise nothing
                // is queued.
                if(bytesAvailable > totalBytes)
                {
                    foreach (SwtorAsset asset in _DownloadManager.SwtorAssets)
                    {
                        foreach (DownloadPart part in asset.AvailableDownloads)
                        {
                            // Each upgrade step gets its own folder under the install path: asset
                            // a going 5to6 gives a_5to6\. Every part of that step is saved there
                            // under the last segment of its URL.
                            string fileDownloadDir = _DownloadManager.SwtorPath + "{0}_{1}to{2}\\";
                            string fileName = part.URL.Split('/').Last();
                            fileDownloadDir = string.Format(fileDownloadDir, asset.Name, part.FromVersion, part.ToVersion);

                            if(Directory.Exists(fileDownloadDir))
                            {
                                // Existing files trigger a Yes/No prompt for each part. No skips
                                // queuing this part and leaves the files, so the next part of the
                                // same step asks again; Yes deletes every file in the folder.
                                int filesInPath = Directory.GetFiles(fileDownloadDir).Count();
                                if(filesInPath > 0)
                                {
                                    DialogResult res = System.Windows.Forms.MessageBox.Show(fileDownloadDir + " already exists. Do you want to overwrite it?", "Patch File Exists", MessageBoxButtons.YesNo);

                                    if (res != DialogResult.Yes)
                                    {
                                        continue;
                                    }

                                    foreach(string path in Directory.GetFiles(fileDownloadDir))
                                    {
                                        File.Delete(path);
                                    }
                                }
                            }

                            // The folder must exist before the WebClient writes into it; creating
                            // an existing folder does nothing.
                            Directory.CreateDirectory(fileDownloadDir);
                            fileDownloadDir = fileDownloadDir + fileName;

                            _DownloadQueue.Add(new KeyValuePair<Uri, string>(new Uri(part.URL), fileDownloadDir));
                        }
                    }
                }
                else
                {
                    AddStringToConsole("\nNot enough space on drive, aborting download.");
                }
                
                // Only the head of the queue is started here; downloaderFileFinished starts each
                // following file.
                if(_DownloadQueue.Count > 0)
                {
                    KeyValuePair<Uri, string> pair = _DownloadQueue[0];
                    AddStringToConsole("\nDownloading from " + pair.Key);
                    _Downloader.DownloadFileAsync(pair.Key, pair.Value);
                }
                else
                {
                    // Nothing was queued, because every part was declined or space was lacking.
                    // Clearing _Downloader lets OnDownloadThreadDone finish the run.
                    _DownloadQueue = null;
                    _Downloader = null;
                    AddStringToConsole("\nFinished Downloading");
                    UpdateLabelText("Download Status: Done");
                    UpdateProgressPercentage(0);
                    OnDownloadThreadDone(null, null);
                }
            }
        }

        /// <summary>
        /// A zero baseline, or a byte count lower than the last one, means a new file has started:
        /// the baseline resets and no speed is shown. Otherwise updates come at most once per
        /// second. Speed is the bytes gained divided by 1024 and by whole elapsed seconds, so
        /// 3,145,728 bytes over 1.5 s divides by 1 and gives 3072 KB/s.
        /// </summary>
        private void downloaderProgressChanged(object sender, DownloadProgressChangedEventArgs args)
        {
            if (LastBytesReceived == 0 || args.BytesReceived < LastBytesReceived)
            {
                LastUpdate = System.DateTime.Now;
                UpdateProgressPercentage(args.ProgressPercentage);
                LastBytesReceived = args.BytesReceived;
                string str = "Download Progress: {0}%, {1}MB of {2}MB";
                UpdateLabelText(string.Format(str, args.ProgressPercentage, args.BytesReceived / 1024 / 1024, args.TotalBytesToReceive / 1024 / 1024));
            }
            else
            {
                TimeSpan diff = System.DateTime.Now - LastUpdate;
                if (diff.TotalSeconds < 1)
                {
                    return;
                }

                UpdateProgressPercentage(args.ProgressPercentage);

                long bytesDifference = args.BytesReceived - LastBytesReceived;
                LastBytesReceived = args.BytesReceived;
                LastUpdate = System.DateTime.Now;

                long kbPerSecond;
                if (diff.TotalSeconds > 0)
                {
                    kbPerSecond = bytesDifference / 1024 / (long)diff.TotalSeconds;
                }
                else
                {
                    kbPerSecond = bytesDifference / 1024;
                }

                string str = "Download Progress: {0}%, {1}MB of {2}MB - {3}KB/s";
                UpdateLabelText(string.Format(str, args.ProgressPercentage, args.BytesReceived / 1024 / 1024, args.TotalBytesToReceive / 1024 / 1024, kbPerSecond));
            }
        }

        /// <summary>
        /// Marshals to the UI thread, then retries, skips or advances the head of the queue. A
        /// failed file is retried while _RetryCount is below 3, which allows three retries after
        /// the first failure; the fourth failure logs a skip. Success or a skip resets the count,
        /// drops the head, and starts the next file or, when the queue is empty, clears state and
        /// ends the run.
        /// </summary>
        private void downloaderFileFinished(object sender, AsyncCompletedEventArgs args)
        {
            if(this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)delegate () {
                    downloaderFileFinished(sender, args);
                });
            }
            else
            {

                if (args.Error != null && _RetryCount < 3)
                {
                    _RetryCount++;
                    AddStringToConsole("\nDownload failed: " + args.Error.Message + "\nRetrying..");

                    KeyValuePair<Uri, string> pair = _DownloadQueue[0];
                    AddStringToConsole("\nDownloading from " + pair.Key);

                    _Downloader.DownloadFileAsync(pair.Key, pair.Value);
                }
                else
                {
                    if (args.Error != null)
                    {
                        AddStringToConsole("\nDownload failed: " + args.Error.Message + "\nSkipping " + _DownloadQueue[0].Key);
                    }
                    _RetryCount = 0;
                    _DownloadQueue.RemoveAt(0);
                    if (_DownloadQueue.Count > 0)
                    {
                        KeyValuePair<Uri, string> pair = _DownloadQueue[0];
                        AddStringToConsole("\nDownloading from " + pair.Key);

                        _Downloader.DownloadFileAsync(pair.Key, pair.Value);
                    }
                    else
                    {
                        // _Downloader must be null before OnDownloadThreadDone is called, or the
                        // guard there ignores the call.
                        _DownloadQueue = null;
                        _Downloader = null;
                        AddStringToConsole("\nFinished Downloading");
                        downloadLabel.Text = "Download Status: Done";
                        UpdateProgressPercentage(0);
                        OnDownloadThreadDone(null, null);
                    }
                }
                
            }
        }
    }
}
