/*
 * Tests that DataRequestFile uploads a request file over FTP into a location's folder or into the
 * host's root, and that it returns false when the host cannot be reached. Each test instance gets
 * a fresh temp folder holding a two-line request file, and a loopback FTP server that starts
 * listening from its field initializer. Dispose stops the server and removes the folder. The
 * nested FtpServer serves one control connection at a time from a fixed set of replies. On PASV it
 * opens a data listener, and it records each STOR body in Stored under the absolute path built
 * from the session's current directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using TALLENEX.GalveVo.Framework.ContractModel.Import;
using Xunit;

namespace TALLENEX.GalveVo.Service.DataRequest.Tests
{
    public class DataRequestFileTests : IDisposable
    {
        /// <summary>
        /// A GUID in the name gives every test instance its own folder, so tests running side by
        /// side never see each other's files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "data-request-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string file;
        private readonly FtpServer server = new FtpServer();

        public DataRequestFileTests()
        {
            Directory.CreateDirectory(folder);
            file = Path.Combine(folder, "XBBG_42.REQ");
            // The CRLF endings are part of what the test compares after the transfer, so the
            // stored text must come back byte for byte.
            File.WriteAllText(file, "START-OF-FILE\r\nEND-OF-FILE\r\n");
        }

        public void Dispose()
        {
            // The server is stopped before its folder goes. The failing-upload test has already
            // stopped it, so there Stop is called a second time.
            server.Stop();
            Directory.Delete(folder, true);
        }

        // A request file goes to the location's FTP folder under its own name; a one-character folder ("/")
        // means the root of the host.
        [Fact]
        public void ARequestFileIsUploadedIntoTheFolderOrTheRootOfTheHost()
        {
            var requests = new DataRequestFile(null);

            Assert.True(requests.Upload(Location(server.Host, "requests"), file));
            Assert.True(requests.Upload(Location(server.Host, "/"), file));

            // The client sent "requests" and "/" as folders. The server resolves them against its
            // root "/", giving "/requests/XBBG_42.REQ" and "/XBBG_42.REQ", in the order of the two
            // uploads.
            Assert.Equal(new[] { "/requests/XBBG_42.REQ", "/XBBG_42.REQ" }, server.Stored.Keys);
            Assert.Equal("START-OF-FILE\r\nEND-OF-FILE\r\n", server.Stored["/XBBG_42.REQ"]);
        }

        // An upload that cannot reach its host is logged and reported as not done.
        [Fact]
        public void AnUploadThatCannotConnectReportsFalse()
        {
            // With the listener stopped, the client's connection to the recorded port is refused,
            // so Upload has to report failure.
            server.Stop();

            Assert.False(new DataRequestFile(null).Upload(Location(server.Host, "requests"), file));
        }

        private static ImportDataFileFtpLocation Location(string host, string folder)
        {
            return new ImportDataFileFtpLocation { HostName = host, FtpFolderName = folder, UserName = "bbg", Password = "secret" };
        }

        /// <summary>
        /// Just enough of an FTP server on 127.0.0.1 for one client at a time to store files in passive mode.
        /// </summary>
        private class FtpServer
        {
            /// <summary>
            /// Port 0 lets the operating system choose a free port, which the constructor reads
            /// back from LocalEndpoint.
            /// </summary>
            private readonly TcpListener control = new TcpListener(IPAddress.Loopback, 0);
            public readonly Dictionary<string, string> Stored = new Dictionary<string, string>();

            public FtpServer()
            {
                control.Start();
                Host = "127.0.0.1:" + ((IPEndPoint)control.LocalEndpoint).Port;
                // The accept loop runs on the thread pool. Listening has already started, so a
                // client that connects before Serve reaches AcceptTcpClient waits in the backlog
                // instead of being refused.
                Task.Run(() => Serve());
            }

            public string Host { get; private set; }

            public void Stop()
            {
                control.Stop();
            }

            /// <summary>
            /// Sessions run one after another inside the accept loop, so a second client waits
            /// until the first quits or disconnects. Stop makes the pending accept throw, and the
            /// two catches end the loop quietly.
            /// </summary>
            private void Serve()
            {
                try
                {
                    while (true)
                    {
                        using (TcpClient client = control.AcceptTcpClient())
                        {
                            Session(client.GetStream());
                        }
                    }
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }

            private void Session(NetworkStream stream)
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                // FTP replies end in CRLF. AutoFlush sends each reply at once; otherwise the
                // client would wait on a reply sitting in the buffer.
                var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                string current = "/";
                TcpListener data = null;
                writer.WriteLine("220 ready");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string verb = line.Split(' ')[0].ToUpperInvariant();
                    // The argument is everything after the first space. For example, "STOR
                    // XBBG_42.REQ" gives verb "STOR" and argument "XBBG_42.REQ", while "PWD" gives
                    // an empty argument.
                    string argument = line.Length > verb.Length ? line.Substring(verb.Length + 1) : "";
                    switch (verb)
                    {
                        case "USER": writer.WriteLine("331 password"); break;
                        case "PASS": writer.WriteLine("230 logged in"); break;
                        case "PWD": writer.WriteLine("257 \"" + current + "\""); break;
                        case "CWD":
                            // A leading slash replaces the current directory; anything else is
                            // appended to it. From "/", "requests" gives "/requests", and "/"
                            // stays "/".
                            current = argument.StartsWith("/") ? argument : current.TrimEnd('/') + "/" + argument;
                            writer.WriteLine("250 ok");
                            break;
                        case "PASV":
                            data = new TcpListener(IPAddress.Loopback, 0);
                            data.Start();
                            int port = ((IPEndPoint)data.LocalEndpoint).Port;
                            // The port goes out as high and low bytes. For example, port 50001 is
                            // sent as 195,81, because 195 × 256 + 81 = 50001.
                            writer.WriteLine("227 passive (127,0,0,1,{0},{1})", port / 256, port % 256);
                            break;
                        case "STOR":
                            writer.WriteLine("150 sending");
                            // The client's data connection arrives on the listener from the last
                            // PASV. ReadToEnd returns when the client closes that connection after
                            // sending the file.
                            using (TcpClient upload = data.AcceptTcpClient())
                            {
                                // Resolved like CWD. In "/" the name becomes "/XBBG_42.REQ", and
                                // in "/requests" it becomes "/requests/XBBG_42.REQ".
                                string path = argument.StartsWith("/") ? argument : current.TrimEnd('/') + "/" + argument;
                                Stored[path] = new StreamReader(upload.GetStream(), Encoding.ASCII).ReadToEnd();
                            }
                            // Each passive listener serves one transfer, so a later STOR needs a
                            // new PASV.
                            data.Stop();
                            writer.WriteLine("226 stored");
                            break;
                        case "QUIT": writer.WriteLine("221 bye"); return;
                        // Every command without its own case is accepted with 200, so the client's
                        // other settings never fail here.
                        default: writer.WriteLine("200 ok"); break;
                    }
                }
            }
        }
    }
}
