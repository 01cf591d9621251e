// Stand-in for the 3ds Max side of the plug-ins: it opens their windows the way the host does and
// answers their events, and nothing more. With no argument (or an ini path and a version) it opens
// the Fusion gallery; --controls [folder] opens the controls library's example; --register, --register-args ARGS..., --sweep-register, --check-update and
// --check-update-manual open the registration and update-check entries of the host's menus.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Prinotix.Fusion;
using Prinotix.Sweep.Settings;

namespace Prinotix.Host
{
    public static class Program
    {
        const string DefaultVersion = "1.00.00";
        // The host passes the plug-in folder, which holds the licence library.
        static readonly string RootPath = Path.GetDirectoryName(typeof(FusionForm).Assembly.Location);

        [STAThread]
        public static void Main(string[] args)
        {
            // The vendor's web server is reached through http_proxy, which carries no https.
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("http_proxy")))
                WebInfo.Protocol = "http";
            switch (args.ElementAtOrDefault(0))
            {
                // One case per host entry; with no entry named the arguments are [ini file] [version].
                case "--register":
                    new RegistrationForm(89, DefaultVersion, RootPath).ShowDialog();
                    break;
                case "--register-args":
                    new RegistrationForm(89, DefaultVersion, RootPath, args.Skip(1).ToArray()).ShowDialog();
                    break;
                case "--sweep-register":
                    new SweepProfile.RegistrationForm((int)SweepProfile.Product.Plugin.SweepProfile, DefaultVersion, RootPath).ShowDialog();
                    break;
                case "--check-update":
                case "--check-update-manual":
                    CheckForUpdates(args[0] == "--check-update-manual");
                    break;
                case "--controls":
                    // As the host does, an error inside a control is reported and the window stays open.
                    Application.ThreadException += (s, e) => Console.Error.WriteLine(e.Exception.Message);
                    Application.Run(ControlsExample.Build(args.ElementAtOrDefault(1) ?? Environment.CurrentDirectory));
                    break;
                default:
                    string ini = args.ElementAtOrDefault(0) ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Prinotix", "Fusion.ini");
                    Application.Run(OpenGallery(ini, args.ElementAtOrDefault(1) ?? DefaultVersion));
                    break;
            }
        }

        /// <summary>Creates the gallery and joins its events as the host does.</summary>
        public static FusionForm OpenGallery(string iniFile, string version)
        {
            var form = new FusionForm(iniFile, version);
            form.FusionClick += (sender, e) => Console.WriteLine("FusionClick: " + e.Path);
            form.AddtoLibrary += (sender, e) =>
            {
                if (e.UpdatePreview) return;
                // The host saves the selected objects as a new .max file in the library folder.
                string file = Path.Combine(e.Path, "Object_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".max");
                File.WriteAllBytes(file, new byte[0]);
                e.Files.Add(file);
                Console.WriteLine("AddtoLibrary: " + file);
            };
            return form;
        }

        /// <summary>Runs the update check from the UI thread as the host does, until its worker has finished.</summary>
        public static void CheckForUpdates(bool manual)
        {
            var loop = new WorkerLoop();
            SynchronizationContext.SetSynchronizationContext(loop);
            CheckUpdate.GetUpdateInfo(manualCheckUpdate: manual);
            if (loop.Started) Application.Run();
        }

        // Ends the message loop once the worker's completion (the only post) has run.
        sealed class WorkerLoop : SynchronizationContext
        {
            readonly SynchronizationContext ui = new WindowsFormsSynchronizationContext();
            public bool Started;
            public override void OperationStarted() => Started = true;
            public override void Post(SendOrPostCallback d, object state) => ui.Post(s => { try { d(s); } finally { Application.ExitThread(); } }, state);
        }
    }
}
