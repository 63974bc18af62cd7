/*
 * Lets the tests run the launcher, the server and X tools as child processes and read their
 * output. Paths locates the built programs, and Run starts a process and collects its lines on a
 * thread. Workspace gives each test a folder holding Launcher.exe, and UpdateServer lays out a
 * server folder and serves it on a free port. Screen finds windows through xwininfo. Tests run one
 * at a time, because they share the X display and the test host's Bin folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    static class Paths
    {
        /// <summary>
        /// The root is found once, by walking up from the test binaries to the folder holding
        /// Launcher.slnx. The paths below are the Debug net48 outputs under it.
        /// </summary>
        public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
        public static readonly string Launcher = Root + "/src/bin/Debug/net48/Launcher.exe";
        public static readonly string Stub = Root + "/stubs/Stub/bin/Debug/net48/Stub.exe";
        public static readonly string Server = Root + "/stubs/server/bin/Debug/net48/Server.exe";

        static string FindRoot(string folder)
        {
            // The trailing slash is trimmed first, or GetDirectoryName would return the same
            // folder and the walk would never climb.
            return File.Exists(Path.Combine(folder, "Launcher.slnx")) ? folder : FindRoot(Path.GetDirectoryName(folder.TrimEnd('/')));
        }

        public static string NewFolder()
        {
            // Each call makes a unique folder under the temp path, so tests never see each other's
            // files.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "launcher-" + Guid.NewGuid().ToString("N"))).FullName;
        }
    }

    /// <summary>A started process, its output collected; ended by its id when it outlives its time.</summary>
    sealed class Run : IDisposable
    {
        readonly Process process;
        readonly StringBuilder output = new StringBuilder();
        readonly Thread reader;

        public Run(string folder, string fileName, params string[] arguments)
        {
            // Each argument is wrapped in double quotes so that one with spaces, such as -demo 1,
            // stays a single argument.
            var info = new ProcessStartInfo(fileName, string.Join(" ", arguments.Select(a => "\"" + a + "\"")));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.StandardOutputEncoding = Encoding.UTF8;
            info.WorkingDirectory = folder;
            // The process, and any children that inherit its environment, load libSetLocalTime.so.
            info.EnvironmentVariables["LD_PRELOAD"] = Paths.Root + "/stubs/Stub/bin/Debug/net48/libSetLocalTime.so";
            process = Process.Start(info);
            // ReadLine returns null only once every holder of the pipe's write end has closed it.
            // Children that inherit the output therefore keep this thread reading after the
            // process itself ends.
            reader = new Thread(() =>
            {
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    // The lock is needed because the test thread reads Output while lines are
                    // still arriving.
                    lock (output) output.AppendLine(line);
                }
            });
            reader.Start();
        }

        public string Output
        {
            get { lock (output) return output.ToString(); }
        }

        public bool WaitFor(string text, int seconds = 30)
        {
            // Polls ten times a second, so the default 30 seconds allows up to 300 checks.
            for (int i = 0; i < seconds * 10 && !Output.Contains(text); i++) Thread.Sleep(100);
            return Output.Contains(text);
        }

        /// <summary>Waits for the process and every process that writes to its output.</summary>
        public string Finish(int seconds = 60)
        {
            // On timeout the process is killed. The reader then gets as long again to see the
            // output close, and whatever was collected is returned either way.
            if (!process.WaitForExit(seconds * 1000)) Dispose();
            reader.Join(seconds * 1000);
            return Output;
        }

        public void Dispose()
        {
            // Only this process is killed, by its id, not its children. If it has already exited,
            // the lookup throws and the error is ignored, so calling Dispose twice does nothing
            // more.
            try { Process.GetProcessById(process.Id).Kill(); } catch { }
        }
    }

    /// <summary>A workspace that holds the real Launcher.exe.</summary>
    sealed class Workspace : IDisposable
    {
        /// <summary>
        /// Each workspace folder starts with a copy of the built launcher and is deleted, with
        /// everything in it, on Dispose.
        /// </summary>
        public readonly string Folder = Paths.NewFolder();

        public Workspace()
        {
            File.Copy(Paths.Launcher, Path.Combine(Folder, "Launcher.exe"));
        }

        public string this[string name]
        {
            get { return Path.Combine(Folder, name); }
        }

        public Run Start(string program, params string[] arguments)
        {
            // The program is run under mono, with its path taken relative to the workspace, which
            // is the working directory.
            return new Run(Folder, "mono", new[] { program }.Concat(arguments).ToArray());
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>The server stand-in on a free port of 127.0.0.1, serving the folder that demo.sh lays out.</summary>
    sealed class UpdateServer : IDisposable
    {
        public readonly string Folder = Paths.NewFolder();
        public readonly string Host;
        readonly Run run;

        public UpdateServer(int minutes = 0)
        {
            // demo.sh fills the folder before the server starts, so the first request already
            // finds the files.
            new Run(Paths.Root, "bash", Paths.Root + "/stubs/server/demo.sh", Folder).Finish();
            // Binding port 0 lets the system pick a free port, which is then released and passed
            // to the server.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Host = "http://127.0.0.1:" + port;
            // The minutes value shifts the DateTime that the server writes into Launcher.ini.
            run = new Run(Folder, "mono", Paths.Server, port.ToString(), Folder, minutes.ToString());
            // The server prints Serving once its listener has started, so any request made after
            // this point is answered.
            Assert.True(run.WaitFor("Serving"));
        }

        /// <summary>The requests served so far, a line each.</summary>
        public string Requests
        {
            // The server writes a status and path line for each request it answers, so this text
            // grows as the test runs.
            get { return run.Output; }
        }

        public string Link(string type, string application, string arguments, string last)
        {
            // Server.exe prints the link on one line, and Trim drops the newline.
            return new Run(Paths.Root, "mono", Paths.Server, "link", Host, type, application, arguments, last).Finish().Trim();
        }

        public void Dispose()
        {
            // The server is killed before its folder is deleted.
            run.Dispose();
            Directory.Delete(Folder, true);
        }
    }

    static class Screen
    {
        /// <summary>The id of the top-level window whose title starts with title, or null when none shows in time.</summary>
        public static string WaitForWindow(string title, int seconds = 30)
        {
            // Checks four times a second, so the default 30 seconds allows up to 120 listings.
            for (int i = 0; i < seconds * 4; i++)
            {
                string line = new Run("/", "xwininfo", "-root", "-children").Finish()
                    .Split('\n').FirstOrDefault(l => l.Contains("\"" + title));
                // The line's first token is the window id, which xdotool accepts.
                if (line != null) return line.Trim().Split(' ')[0];
                Thread.Sleep(250);
            }
            return null;
        }
    }
}
