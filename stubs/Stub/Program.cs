// Stand-in for the product's other programs, each a copy of this exe under its file name:
// - Launcher.Loading.exe (the progress window): stays while the program that started it runs, then ends;
// - 7z.exe: hands its arguments, backslashes turned into slashes, to Debian's 7z and returns its exit code;
// - any other name (Launcher.Register.exe, Launcher.Install.exe, an application, Launcher.exe):
//   prints its file name, its arguments and the lines of each file that an argument names.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

static class Stub
{
    static int Main(string[] args)
    {
        string name = Path.GetFileName(Assembly.GetEntryAssembly().Location);
        if (name.Equals("Launcher.Loading.exe", StringComparison.OrdinalIgnoreCase))
        {
            int parent = ParentId();
            while (ParentId() == parent)
            {
                Thread.Sleep(500);
            }
            return 0;
        }
        if (name.Equals("7z.exe", StringComparison.OrdinalIgnoreCase))
        {
            var info = new ProcessStartInfo("7z", string.Join(" ", args.Select(a => "\"" + a.Replace('\\', '/') + "\"")));
            info.UseShellExecute = false;
            using (Process sevenZip = Process.Start(info))
            {
                sevenZip.WaitForExit();
                return sevenZip.ExitCode;
            }
        }
        Console.WriteLine(name + " started");
        foreach (string arg in args)
        {
            Console.WriteLine(name + " arg " + arg);
            if (File.Exists(arg))
            {
                foreach (string line in File.ReadAllLines(arg))
                {
                    Console.WriteLine(name + " line " + line);
                }
            }
        }
        return 0;
    }

    // The parent's id from /proc: it changes when the parent ends and this process is handed on.
    static int ParentId()
    {
        string stat = File.ReadAllText("/proc/self/stat");
        return int.Parse(stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1]);
    }
}
