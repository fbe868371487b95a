/*
 * Sets up one local HTTP server shared by the tests: a python3 process on a free loopback port,
 * with WebRequest's default proxy aimed at it. Each Cdn also gets a random folder under Temp.Root,
 * and AddPart writes part files there by their URL path. xUnit builds one Cdn for the "cdn"
 * collection and disposes it after that collection's last test, so every test class in it shares
 * one server and one folder. Temp gives each test its own folder under the same root.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace SWTOR_Predownloader.Tests
{
    // Starts the patch CDN stand-in (stubs/cdn.py) over a temp folder and points every request at it, as http_proxy does for the program.
    public class Cdn : IDisposable
    {
        public string Folder = Temp.NewFolder();
        private Process _Server;

        public Cdn()
        {
            // Port 0 makes the OS choose a free port, which is read back and released so the
            // server process can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cdn.py");
            // Script and folder are quoted because temp paths may hold spaces.
            _Server = Process.Start(new ProcessStartInfo("python3", "\"" + script + "\" \"" + Folder + "\" " + port) { UseShellExecute = false });
            // Tries to connect every 100 ms until the server accepts; at the hundred-and-first
            // failure the filter no longer matches, so the SocketException leaves the constructor
            // after about ten seconds.
            for (int tries = 0; ; tries++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port)) { }
                    break;
                }
                catch (SocketException) when (tries < 100)
                {
                    Thread.Sleep(100);
                }
            }
            // Requests for the cdn-patch.swtor.com URLs that go through the default proxy reach
            // this server.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
        }

        public byte[] AddPart(string path, int size)
        {
            byte[] bytes = new byte[size];
            // Seeding with the size gives the same bytes for the same size; the returned copy lets
            // tests compare downloaded files.
            new Random(size).NextBytes(bytes);
            Temp.Write(Path.Combine(Folder, path), bytes);
            return bytes;
        }

        public void Dispose()
        {
            _Server.Kill();
            // Removes all of Root, so every test's folder goes too, not only Folder.
            Directory.Delete(Temp.Root, true);
        }
    }

    [CollectionDefinition("cdn")]
    public class CdnCollection : ICollectionFixture<Cdn>
    {
    }

    public static class Temp
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "SWTOR_Predownloader.Tests");

        public static string NewFolder()
        {
            // The trailing separator lets callers append relative names by plain concatenation.
            string folder = Path.Combine(Root, Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static void Write(string path, byte[] bytes)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
        }

        public static void Write(string path, string text)
        {
            Write(path, System.Text.Encoding.ASCII.GetBytes(text));
        }
    }
}
