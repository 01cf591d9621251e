/*
 * Drives the Fusion and Sweep Profile registration, licence and update-check flows end to end
 * through Program.Main, scripting each dialog with Answer. xUnit makes a new instance per test, so
 * the constructor and Dispose run around every test: the constructor makes a unique temporary
 * folder and points XDG_DATA_HOME into it, so key files and logs land there, and Dispose restores
 * the variable and deletes the folder. Answer has to be called before Program.Main, because Main
 * blocks in its message loop and only that loop runs the queued steps. Tests that reach the
 * network start WebStandIn on the same temporary folder.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ManagedServices;
using Prinotix.Fusion;
using Prinotix.Fusion.Registration;
using Prinotix.Host;
using Prinotix.Sweep.Settings;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace Prinotix.Tests
{
    /// <summary>The registration, licence and update-check entries, opened through the example host.</summary>
    public class RegistrationTests : IDisposable
    {
        /// <summary>
        /// Caption of the Fusion registration form; Answer matches it against form titles.
        /// </summary>
        const string Fusion = "Fusion Registration 3.1.0";
        /// <summary>
        /// A new GUID per instance keeps concurrent or leftover runs from sharing files.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "prinotix-reg-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Captured at construction, before the constructor overwrites it, so Dispose can put back
        /// the old value, null included.
        /// </summary>
        readonly string oldData = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        /// <summary>
        /// Follows the redirected XDG_DATA_HOME, so it points where the product writes the Fusion
        /// key during the test.
        /// </summary>
        string KeyFile => Path.Combine(dir, "data", "Prinotix", "Fusion.key");

        public RegistrationTests()
        {
            Directory.CreateDirectory(dir);
            // LocalApplicationData (the licence folder) goes to a temporary folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(dir, "data"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldData);
            // Recursive delete removes the key files, logs and copied XML the tests leave behind.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Goes four folders up from the test assembly's folder to the repository root before
        /// resolving path.
        /// </summary>
        static string Repo(string path) => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(RegistrationTests).Assembly.Location), "../../../..", path));
        /// <summary>
        /// First throws if no button has exactly this text, which fails the step.
        /// </summary>
        static void Click(Form form, string text) => form.All().OfType<Button>().First(b => b.Text == text).PerformClick();
        /// <summary>
        /// Types into the control named licenseTextBox, then presses Apply on the same form.
        /// </summary>
        static void TypeKey(Form form, string key) { form.All().First(c => c.Name == "licenseTextBox").Text = key; Click(form, "Apply"); }

        /// <summary>Answers the dialogs a job opens: each step waits for a shown form with its title and runs from its message loop.</summary>
        static void Answer(params (string title, Action<Form> act)[] steps)
        {
            // Shared by every tick, so steps run strictly in order, each at most once.
            int next = 0;
            // A WinForms timer ticks on the thread's message loop, so it keeps firing inside the
            // nested loops of modal dialogs opened by Program.Main.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // Once every step has run the timer disposes itself and stops polling.
                if (next == steps.Length) { timer.Dispose(); return; }
                // OpenForms is copied before filtering; the last visible form with the title is
                // taken, so when dialogs share a title the newest one is answered.
                var form = Application.OpenForms.Cast<Form>().ToList().LastOrDefault(f => f.Visible && f.Text == steps[next].title);
                // The expected dialog is not shown yet; the next tick, 50 ms later, looks again.
                if (form == null) return;
                // The index advances before the action runs, so a modal dialog opened by the
                // action cannot make the same step run twice.
                var act = steps[next++].act;
                // BeginInvoke posts the action, so the tick returns first and an action that opens
                // a modal dialog does not stop the timer from serving the next step.
                form.BeginInvoke((Action)(() => act(form)));
            };
            timer.Start();
        }

        [Fact]
        public void ApplyLicenseWritesTheKeyFileAndShowsTheLibrarysRefusal()
        {
            string shown = null;
            Answer((Fusion, f => Click(f, "Apply License")),
                ("Select file", f => TypeKey(f, "TYPED-KEY-1")),
                ("Fusion registration", f => { shown = Dialogs.MessageText(f); f.Close(); }));
            Program.Main(new[] { "--register" });
            // The typed key is written to the key file even though the licence library refuses it.
            Assert.Equal("TYPED-KEY-1", File.ReadAllText(KeyFile));
            Assert.Equal("The license is invalid.", shown);
            // After applying, the last script sent asks each Fusion object in the scene to check
            // its licence.
            Assert.Equal("for obj in objects where classOf obj == Fusion do (obj.FusionLicenseIsActive();)", MaxscriptSDK.Scripts.Last());
        }

        [Fact]
        public void IdentificationFileIsCollectedAndSerializedThenEndsAtTheWithheldEncryptionKey()
        {
            // Record.Exception catches the exception inside the step, so it is kept for the
            // asserts instead of escaping the dialog's message loop.
            Exception generate = null, firstKey = null;
            string fusionMove = null, sweepMove = null;
            // Generate and a first key's exchange let the exception out; Move License shows it.
            Answer((Fusion, f => generate = Record.Exception(() => Click(f, "Generate Identification File"))),
                (Fusion, f => firstKey = Record.Exception(() => Click(f, "Apply License"))),
                ("Select file", f => TypeKey(f, "A202cb962axxxxx")));
            Program.Main(new[] { "--register" });
            Answer((Fusion, f => Click(f, "Move License")),
                ("Select the current license for Deactivation", f => TypeKey(f, "OLD-KEY")),
                ("Fusion registration", f => { fusionMove = Dialogs.MessageText(f); f.Close(); }));
            Program.Main(new[] { "--register" });
            Answer(("Sweep Profile Registration 3.1.0", f => Click(f, "Move License")),
                ("Select license for deactivation", f => TypeKey(f, "OLD-KEY")),
                ("Sweep Profile registration", f => { sweepMove = Dialogs.MessageText(f); f.Close(); }));
            Program.Main(new[] { "--sweep-register" });

            // Both failures come from the same path: a FormatException thrown in Crypto.Encrypt
            // while GetRegistrationString builds the registration data.
            foreach (var e in new[] { generate, firstKey })
            {
                Assert.IsType<FormatException>(e);
                Assert.Contains("Crypto.Encrypt", e.StackTrace);
                Assert.Contains("GetRegistrationString", e.StackTrace);
            }
            // Move License catches that same failure and shows its message in the Fusion and Sweep
            // registration dialogs alike.
            Assert.Equal(generate.Message, fusionMove);
            Assert.Equal(generate.Message, sweepMove);
            // The failed first-key exchange leaves no key file behind.
            Assert.False(File.Exists(KeyFile));
        }

        [Fact]
        public void UploadReachesTheRegistrationServerAndReturnsItsRefusal()
        {
            using (var web = WebStandIn.Start(dir))
            {
                WebInfo.Protocol = "http";
                string id = Path.Combine(dir, "machine.id");
                File.WriteAllText(id, "id");
                // Posts the file with the form field product=89 to the registration address; the
                // reply bytes are decoded as UTF-8.
                byte[] reply = Upload.UploadFiles(WebInfo.Registration, new NameValueCollection { { "product", "89" } }, id);
                Assert.Equal("Registration is not available here: this test server issues no licence keys.", Encoding.UTF8.GetString(reply));
            }
        }

        [Fact]
        public void UnattendedModesTryEachKeyInTurnAndLogEachTry()
        {
            string keys = Path.Combine(dir, "keys.txt"), folder = Path.Combine(dir, "keys");
            // Of the four lines the blank one is dropped and "key-a" repeats "KEY-A" ignoring
            // case, leaving two keys to try.
            File.WriteAllLines(keys, new[] { "KEY-A", "", "key-a", "KEY-B" });
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "1.key"), "FILE-KEY-1\n");
            File.WriteAllText(Path.Combine(folder, "2.key"), "FILE-KEY-2\n");
            // Counts refusal entries, each followed by a separator line of dashes.
            int Tries(string log) => Regex.Matches(File.ReadAllText(log), "Code:3. The license is invalid\n-+\n").Count;

            // A keys file: blank lines and repeats (in any case) are dropped; refused keys stay in the file.
            Program.Main(new[] { "--register-args", "ActivationKeysFile:" + keys });
            // The log sits beside the keys file; both remaining keys are refused, so there are two
            // entries.
            Assert.Equal(2, Tries(Path.Combine(dir, "license.log")));
            // Each key is written before it is checked, so the file holds the last key tried,
            // KEY-B.
            Assert.Equal("KEY-B", File.ReadAllText(KeyFile));
            Assert.Equal(4, File.ReadAllLines(keys).Length);

            // A keys folder: each .key file's key is applied; refused files stay.
            Program.Main(new[] { "--register-args", "LicensesKeysPath:" + folder });
            Assert.Equal(2, Tries(Path.Combine(folder, "license.log")));
            // Either key may be the last written, so the order the folder is read in is not fixed
            // by the test.
            Assert.Contains(File.ReadAllText(KeyFile), new[] { "FILE-KEY-1", "FILE-KEY-2" });
            // Two .key files plus the license.log written into the folder.
            Assert.Equal(3, Directory.GetFiles(folder).Length);

            // The identification mode with no target folder says so.
            string shown = null;
            // The message box has an empty caption, so the step matches the empty title.
            Answer(("", f => { shown = Dialogs.MessageText(f); f.Close(); }));
            Program.Main(new[] { "--register-args", "openDirectory:true" });
            Assert.Equal("Please specify a valid directory", shown);
        }

        [Fact]
        public void UpdateCheckOffersANewerVersionSaysWhenNoneIsAndHonoursUpdateIni()
        {
            // Update.ini is looked for in the parent of the folder that holds CheckUpdate's
            // assembly.
            string ini = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(typeof(CheckUpdate).Assembly.Location)), "Update.ini");
            string xml = Path.Combine(dir, "Fusion.xml"), offer = null, latest = null;
            using (var web = WebStandIn.Start(dir))
            {
                WebInfo.Protocol = "http";
                // Automatic checks stop at Update=false in Update.ini beside the plug-in folder.
                File.WriteAllText(ini, "[Update]\nUpdate=false\n");
                // The finally deletes the file even if the check throws, so later runs are not
                // left with updates turned off.
                try { Program.CheckForUpdates(false); }
                finally { File.Delete(ini); }
                // No POST reached the server, so the automatic check stopped before asking.
                Assert.DoesNotContain(web.Lines, l => l.StartsWith("POST"));

                // Copied into the folder WebStandIn serves, so the server's answer carries version
                // 1.01.00.
                File.Copy(Repo("stubs/WebServer/updates/Fusion.xml"), xml);
                Answer(("Fusion new version", f => { offer = Dialogs.MessageText(f); Click(f, "No"); }));
                Program.CheckForUpdates(true);
                Assert.StartsWith("The new version of Fusion is available\nCurrent version: 1.0.0.0\nNew version: 1.01.00\n", offer);
                // The request body carries the current version and the product name.
                Assert.Contains(web.Lines, l => l.StartsWith("version=1.0.0.0&product_name=Fusion&"));

                File.WriteAllText(xml, File.ReadAllText(xml).Replace("1.01.00", "1.00.00"));
                Answer(("Check for Updates", f => { latest = Dialogs.MessageText(f); f.Close(); }));
                Program.CheckForUpdates(true);
                Assert.Equal("You already have the latest version (1.0.0.0) installed", latest);

                // An answer without release notes has no notes to list.
                File.WriteAllText(xml, Regex.Replace(File.ReadAllText(xml), "<whatnew.*</whatnew>", ""));
                var update = new UpdateCheck(new UpdateCheck.UpdateInfo((IntPtr)(int)Product.Plugin.Fusion, 0, "1.0.0.0", new List<int>(), "", true, false, false)).GetUpdateVersion();
                Assert.Empty(update.GetWhatNewInfo(0));
            }
            Assert.False(File.Exists(ini));
        }
    }
}
