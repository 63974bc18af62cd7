// Stand-in for the update server: its SoftWare folder and the Launcher.aspx page that writes Launcher.ini.
//   mono Server.exe PORT FOLDER [MINUTES]   serves FOLDER as http://127.0.0.1:PORT/SoftWare/, its clock shifted by MINUTES
//   mono Server.exe link HOST AppRuns APPLICATION ARGUMENTS "UserName|PassportGuid|Module_ID|ProInst_ID|NowActInst_ID"
//   mono Server.exe link HOST Install APPLICATION ARGUMENTS GROUP
// FOLDER holds Launcher.exe, Core\ (the files handed out to Bin\), AppRuns\<application>.ini (the [AppRuns] entry
// of each application), Install.ini (the [Install] entries) and the files they name.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using SuperMap.RealEstate.Launcher;

static class Server
{
    static int Main(string[] args)
    {
        if (args[0] == "link")
        {
            Console.WriteLine("smre://" + args[2] + "/" + string.Join("/", new[] { args[1], args[3], args[4], args[5] }.Select(System_Extend.ToEncrypt)));
            return 0;
        }
        string folder = Path.GetFullPath(args[1]);
        double minutes = args.Length > 2 ? double.Parse(args[2]) : 0;
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
        listener.Start();
        Console.WriteLine("Serving " + folder + " at http://127.0.0.1:" + args[0] + "/SoftWare/");
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
            byte[] body = null;
            if (path.Equals("/SoftWare/Launcher.aspx", StringComparison.OrdinalIgnoreCase))
            {
                body = new UTF8Encoding(false).GetBytes(LauncherIni(folder, context.Request.QueryString["Type"], context.Request.QueryString["Name"], minutes));
            }
            else if (path.StartsWith("/SoftWare/") && File.Exists(Path.Combine(folder, path.Substring(10))))
            {
                body = File.ReadAllBytes(Path.Combine(folder, path.Substring(10)));
            }
            context.Response.StatusCode = body == null ? 404 : 200;
            Console.WriteLine(context.Response.StatusCode + " " + context.Request.Url.PathAndQuery);
            if (body != null)
            {
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
            context.Response.Close();
        }
    }

    static string LauncherIni(string folder, string type, string name, double minutes)
    {
        string entry = type == "Install" ? Path.Combine(folder, "Install.ini")
            : type == "AppRuns" ? Path.Combine(folder, "AppRuns", name + ".ini") : null;
        if (entry == null || !File.Exists(entry))
        {
            return "[Error]\r\n服务器没有 " + type + " " + name + " 的配置！\r\n";
        }
        var ini = new StringBuilder();
        ini.Append("[Launcher]\r\n");
        ini.Append("Version:" + FileVersion(Path.Combine(folder, "Launcher.exe")) + "\r\n");
        ini.Append("DateTime:" + DateTime.Now.AddMinutes(minutes).ToString("yyyy-MM-dd HH:mm:ss").ToEncrypt() + "\r\n");
        ini.Append("[Core]\r\n");
        foreach (string file in Directory.GetFiles(Path.Combine(folder, "Core")).OrderBy(f => f))
        {
            ini.Append("File:Core\\" + Path.GetFileName(file) + "\r\n");
            ini.Append("Version:" + FileVersion(file) + "\r\n");
            ini.Append("Path:Core/" + Path.GetFileName(file) + "\r\n");
        }
        ini.Append("\r\n");
        return ini + File.ReadAllText(entry);
    }

    static string FileVersion(string file)
    {
        return File.Exists(file) ? FileVersionInfo.GetVersionInfo(file).FileVersion : "";
    }
}
