using System;
using System.ServiceProcess;
using System.Threading;
using System.Text.RegularExpressions;
using System.IO;
using TALLENEX.GalveVo.Utilities.Logging.Manager;
using System.Net.Mail;
using Microsoft.Win32;
using System.Security.Principal;
using System.Net;

namespace TALLENEX.GalveVo.WindowsServices
{
    class TestHarness : ServiceBase
    {
        //Use of FileSystemWatcher to detect for changes to Distribution File
        System.IO.FileSystemWatcher fsWatcher;

        private System.ComponentModel.IContainer components;

        public TestHarness()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            // The wait below blocks, so it runs on its own thread to let OnStart return promptly; a
            // background thread, so that it does not keep the process alive once the service stops.
            new Thread(LaunchDistributionFileWatcher) { IsBackground = true }.Start();
            LoggingManager.Info("TestHarness started, checking the work queue for finished matching workers every 10 s");
        }

        public void LaunchDistributionFileWatcher()
        {
            AutoResetEvent autoEvent = new AutoResetEvent(false);
            // Blocks until autoEvent is set. The timer passes autoEvent to WorkersWatcher.Watch at
            // once and then every 10 seconds, and is disposed once the wait returns. Only then is
            // the folder watcher created.
            using (Timer stateTimer = new Timer(WorkersWatcher.Watch, autoEvent, 0000, 10000)) autoEvent.WaitOne();
            
            fsWatcher = new System.IO.FileSystemWatcher(@"C:\Distribution");
            fsWatcher.EnableRaisingEvents = true;

            fsWatcher.Created += ((object sender, System.IO.FileSystemEventArgs e) =>
            {
                if (e.ChangeType == WatcherChangeTypes.Created)
                {
                    // Only timestamped names such as "Test Distro_12345678T123456.txt" are
                    // compared. The sample name does not match, so the sample is never compared
                    // with itself. Mono's polling watcher (its choice when no inotify instance can be
                    // had) gives the full path as e.Name and so a wrong e.FullPath: the name is taken
                    // from it, and paths are joined by Path.Combine, as Mono reads no backslash in a
                    // path as a separator.
                    if (Regex.IsMatch(Path.GetFileName(e.Name), @"^Test Distro_\d{8}T\d{6}.txt$"))
                    {
                        // {0} becomes PASSED or FAILED, and the resulting text is used as both
                        // subject and body.
                        string emailSubject = "Test Harness Results: File Comparison {0}";
                        string emailBody = string.Empty;

                        if (FileCompare(Path.Combine("C:\\Distribution", Path.GetFileName(e.Name)), Path.Combine("C:\\Distribution", "Test Distro_Sample.txt")))
                        {
                            emailBody = String.Format(emailSubject, "PASSED");
                        }
                        else
                        {
                            emailBody = String.Format(emailSubject, "FAILED");
                        }

                        // Mail goes through an SMTP server on this machine on port 25, with the
                        // service account's network credentials.
                        SmtpClient smtpClient = new System.Net.Mail.SmtpClient("127.0.0.1", 25);
                        smtpClient.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
                        MailMessage message = new System.Net.Mail.MailMessage("build@vendor.example", "rnd@vendor.example", emailBody, emailBody);
                        try
                        {
                            smtpClient.Send(message);
                        }
                        catch (SmtpException)
                        {
                        }
                    }
                }
            });
        }

        private bool FileCompare(string file1, string file2)
        {
            int file1byte;
            int file2byte;
            FileStream fs1 = null;
            FileStream fs2 = null;

            // Determine if the same file was referenced two times.
            if (file1 == file2)
            {
                // Return true to indicate that the files are the same.
                return true;
            }

            // Open the two files.
            do
            {
                // Retries until both files open. A just-created file may still be held by its
                // writer, which raises an IOException.
                try
                {
                    fs1 = new FileStream(file1, FileMode.Open, FileAccess.Read);
                    fs2 = new FileStream(file2, FileMode.Open, FileAccess.Read);
                }
                catch (IOException ex)
                {
                    if (fs1 != null)
                    {
                        fs1.Close();
                        fs1 = null;
                    }
                    if (ex is FileNotFoundException || ex is DirectoryNotFoundException)
                    {
                        return false;
                    }
                    continue;
                }
                catch (UnauthorizedAccessException)
                {
                    if (fs1 != null)
                    {
                        fs1.Close();
                    }
                    return false;
                }
            } while (fs1 == null || fs2 == null);

            // Check the file sizes. If they are not the same, the files
            // are not the same.
            if (fs1.Length != fs2.Length)
            {
                // Close the file
                fs1.Close();
                fs2.Close();

                // Return false to indicate files are different
                return false;
            }

            // Read and compare a byte from each file until either a
            // non-matching set of bytes is found or until the end of
            // file1 is reached.
            do
            {
                // Read one byte from each file.
                file1byte = fs1.ReadByte();
                // ReadByte returns -1 at end of stream. Because the lengths already match, both
                // streams reach -1 on the same pass.
                file2byte = fs2.ReadByte();
            }
            while ((file1byte == file2byte) && (file1byte != -1));

            // Close the files.
            fs1.Close();
            fs2.Close();

            // Return the success of the comparison. "file1byte" is 
            // equal to "file2byte" at this point only if the files are 
            // the same.
            return ((file1byte - file2byte) == 0);
        }

        protected override void OnStop()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.ServiceName = "AC.GalveVo.WindowsServices.TestHarness";
        }
    }
}
