using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Platform;
using zalvoto_tools;
using MySqlHelper = zalvoto_tools.MySqlHelper;

namespace VeldeTec.Tests
{
    // The service as mono-service drives it: OnStart, OnPause, OnContinue, OnStop.
    public class Service : global::VeldeTec.VeldeTec
    {
        public void Start() { OnStart(null); }
        public void Pause() { OnPause(); }
        public void Continue() { OnContinue(); }
        public new void Stop() { OnStop(); }
    }

    // A fresh ERP database, an empty platform stand-in and the shipped ini pointed at it, for each test.
    public static class Harness
    {
        public static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string Data = Path.Combine(Dir, "platform-data");
        private static PlatformServer platform;

        public static void Reset(params string[] settings)
        {
            if (platform == null)
            {
                platform = new PlatformServer(8732, Data);
                platform.Start();
            }
            foreach (string d in new[] { Data, Path.Combine(Dir, "logs") }) if (Directory.Exists(d)) Directory.Delete(d, true);
            Directory.CreateDirectory(Data);
            Process mysql = Process.Start(new ProcessStartInfo("mysql") { RedirectStandardInput = true, UseShellExecute = false });
            mysql.StandardInput.Write(File.ReadAllText(Path.Combine(Dir, "erp.sql")));
            mysql.StandardInput.Close();
            mysql.WaitForExit();
            string[] lines = File.ReadAllLines(Path.Combine(Dir, "config.template.ini"));
            foreach (string s in settings.Concat(new[] { "webServiceUrl=http://localhost:8732/EFwebService_Synchro.asmx" }))
            {
                lines = lines.Select(l => l.StartsWith(s.Substring(0, s.IndexOf('=') + 1)) ? s : l).ToArray();
            }
            File.WriteAllLines(Path.Combine(Dir, "config.ini"), lines);
        }

        // Registers the company, starts with its appkey (the parameters are seeded from the ini), and restarts twice so that
        // the parameters and then the mappings that they name are loaded; the service is left paused.
        public static Service Registered(params string[] settings)
        {
            Reset(settings);
            Service service = new Service();
            service.Start();
            IniFiles.WriteString("synchronous", "appkey", Company()[0]);
            service.Start();
            File.AppendAllLines(Path.Combine(CompanyDir(), "params.txt"), File.ReadAllLines(Path.Combine(Dir, "messages.params")));
            service.Stop();
            service.Start();
            service.Stop();
            service.Start();
            service.Pause();
            return service;
        }

        // What the one-second timer does until the cycle of expire_minute (1) minutes has run once; the service is left paused.
        public static void Cycle(Service service)
        {
            Tick(61);
            service.Pause();
        }

        // The one-second timer's ticks.
        public static void Tick(int times)
        {
            for (int i = 0; i < times; i++) global::VeldeTec.VeldeTec.MydoEvent(null, null);
        }

        public static void Watchdog()
        {
            global::VeldeTec.VeldeTec.MydoEvent_Main(null, null);
        }

        // The registered company as the platform's back office shows it: appkey, id, name, record_isself, code.
        public static string[] Company()
        {
            return File.ReadAllLines(Path.Combine(Data, "companies.txt"))[0].Split('\t');
        }

        public static string CompanyDir()
        {
            return Path.Combine(Data, Company()[1]);
        }

        // What the platform took through a method, one JSON object a line.
        public static string Delivered(string method)
        {
            string file = Path.Combine(CompanyDir(), method + ".txt");
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        public static string Logs()
        {
            string dir = Path.Combine(Dir, "logs");
            return Directory.Exists(dir) ? string.Concat(Directory.GetFiles(dir).Select(File.ReadAllText)) : "";
        }

        public static DataTable Erp(string sql)
        {
            return MySqlHelper.GetDataSet(IniFiles.ReadString("synchronous", "localdb", ""), CommandType.Text, sql).Tables[0];
        }
    }
}
