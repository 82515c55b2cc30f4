using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using TALLENEX.GalveVo.Framework.WorkflowEngine;
using TALLENEX.TM.Framework.DDL;
using Xunit;

namespace TALLENEX.GalveVo.WindowsServices.TestHarness.Tests
{
    /// <summary>
    /// The test harness (035) started as the README starts it, by mono-service in this test's folder, over the GalveVo
    /// database (stubs/SqlServer/start.sh and database/create.sh must have run; 31_test_harness.sql makes task
    /// schedules 18 and 19). It mails to 127.0.0.1:25, where the test takes the mail.
    /// </summary>
    public class TestHarnessTests : IDisposable
    {
        private readonly string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"C:\Distribution");
        private readonly string worker = "equity_euro.px." + Guid.NewGuid().ToString("N").Substring(0, 12);
        private readonly string lockFile = Path.Combine(Path.GetTempPath(), "galvevo-testharness-" + Guid.NewGuid().ToString("N") + ".lock");
        private readonly TcpListener smtp = new TcpListener(IPAddress.Loopback, 25);

        [DllImport("libc")]
        private static extern int mkdir(string path, int mode);

        [DllImport("libc")]
        private static extern int symlink(string target, string linkPath);

        public void Dispose()
        {
            if (File.Exists(lockFile))
                Process.GetProcessById(int.Parse(File.ReadAllText(lockFile).Trim())).Kill();
            smtp.Stop();
            Execute("delete from adm.workers where worker_name = @name");
            foreach (string file in Directory.GetFiles(folder, "Test Distro_*"))
                File.Delete(file);
        }

        private object[] Execute(string sql)
        {
            using (SqlConnection connection = new SqlConnection(DDLService.GetDefaultConnectionString()))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                connection.Open();
                command.Parameters.AddWithValue("@name", worker);
                using (SqlDataReader reader = command.ExecuteReader())
                    return reader.Read() ? new[] { reader[0], reader.Read() ? reader[0] : null } : null;
            }
        }

        // Puts a distribution file into the folder whole, as its writer finishes it, and takes the mail that follows.
        private string Deliver(string name, string text)
        {
            string written = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
            File.WriteAllText(written, text);
            File.Move(written, Path.Combine(folder, name));
            Task<TcpClient> accepted = smtp.AcceptTcpClientAsync();
            Assert.True(accepted.Wait(30000), "no mail for " + name);
            using (TcpClient client = accepted.Result)
            using (StreamReader reader = new StreamReader(client.GetStream()))
            using (StreamWriter writer = new StreamWriter(client.GetStream()) { NewLine = "\r\n", AutoFlush = true })
            {
                string subject = null;
                writer.WriteLine("220 127.0.0.1");
                for (string line = reader.ReadLine(); line != null && !line.StartsWith("QUIT"); line = reader.ReadLine())
                {
                    if (line.StartsWith("DATA"))
                    {
                        writer.WriteLine("354 end with .");
                        for (line = reader.ReadLine(); line != "."; line = reader.ReadLine())
                            if (line.StartsWith("Subject: "))
                                subject = line.Substring(9);
                    }
                    writer.WriteLine("250 ok");
                }
                return subject;
            }
        }

        // A euro equity price worker that ended ProcessingSucceeded in Matching makes the harness move task schedules 18
        // and 19 to two and four minutes on, then watch C:\Distribution (a folder of that name in its working folder):
        // each new timestamped file is compared with the sample there, and PASSED or FAILED mailed. The harness runs
        // without MONO_IOMAP, as the README starts it, and on Mono's polling watcher (Mono's choice where no inotify
        // instance can be had) so that it takes one path on every machine.
        [Fact]
        public void SucceededEuroPriceWorkerMovesTheTestTasksThenEachNewDistributionFileIsMailedPassedOrFailed()
        {
            // Made by libc, as Mono maps some of its calls under MONO_IOMAP=all: there this test's own file writes go to
            // C:/Distribution, which a link makes the same folder.
            mkdir(folder, Convert.ToInt32("755", 8));
            mkdir(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "C:"), Convert.ToInt32("755", 8));
            symlink(@"../C:\Distribution", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "C:/Distribution"));
            File.WriteAllText(Path.Combine(folder, "Test Distro_Sample.txt"), "id|price\n1|10.5\n");
            Execute("update adm.Task_Schedule set start_time = NULL where task_schedule_id in (18, 19)");

            // Saved as 036 WorkflowActivity saves a worker MatchingActivity has taken and processed.
            IWorkflow workflow = Workflow.CreateWorkflow(DDLService.GetDefaultConnectionString(), null);
            Worker matched = new Worker(worker, "Matching") { Status = WorkState.InProcess };
            workflow.AddNewWorker(matched);
            matched.Status = WorkState.ProcessingSucceeded;
            workflow.UpdateWorkerStatus(matched, 0);

            smtp.Start();
            ProcessStartInfo start = new ProcessStartInfo("mono-service", "-l:" + lockFile + " -d:" + AppDomain.CurrentDomain.BaseDirectory + " TALLENEX.GalveVo.WindowsServices.TestHarness.exe") { UseShellExecute = false };
            start.EnvironmentVariables.Remove("MONO_IOMAP");
            start.EnvironmentVariables["MONO_MANAGED_WATCHER"] = "1";
            DateTime started = DateTime.Now;
            Process.Start(start).WaitForExit();

            // 19 is moved after 18.
            object[] moved = null;
            for (int i = 0; i < 60 && (moved = Execute("select start_time from adm.Task_Schedule where task_schedule_id in (18, 19) order by task_schedule_id"))[1] is DBNull; i++)
                Thread.Sleep(500);
            CultureInfo us = CultureInfo.GetCultureInfo("en-US");
            Assert.Contains((string)moved[0], new[] { started.AddMinutes(2).ToString("t", us), DateTime.Now.AddMinutes(2).ToString("t", us) });
            Assert.Contains((string)moved[1], new[] { started.AddMinutes(4).ToString("t", us), DateTime.Now.AddMinutes(4).ToString("t", us) });

            // The folder watcher is made right after the schedules move.
            Thread.Sleep(3000);
            Assert.Equal("Test Harness Results: File Comparison PASSED", Deliver("Test Distro_20240102T030405.txt", "id|price\n1|10.5\n"));
            Assert.Equal("Test Harness Results: File Comparison FAILED", Deliver("Test Distro_20240102T030406.txt", "id|price\n1|10.6\n"));
        }
    }
}
