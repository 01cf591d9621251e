using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;

namespace Prinotix.Tests
{
    /// <summary>Test helpers: answers the modal dialogs a call opens, and makes scratch folders.</summary>
    static class Dialogs
    {
        /// <summary>Runs call; each modal form it opens gets the next answer (found by a timer, so nested
        /// dialogs are answered too). A form left waiting 10 s, or one with no answer left, is closed.</summary>
        public static void Answer(Action call, params Action<Form>[] answers)
        {
            int next = 0, ticks = 0;
            var seen = new System.Collections.Generic.HashSet<Form>();
            Exception error = null;
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                    if (form == null) return;
                    if (seen.Contains(form) && ++ticks < 200) return;
                    ticks = 0;
                    if (!seen.Add(form) || next == answers.Length) { form.Close(); return; }
                    // Answered from the message queue, not in the tick: Mono skips a timer whose tick still runs.
                    var answer = answers[next++];
                    form.BeginInvoke((Action)(() =>
                    {
                        try { answer(form); }
                        catch (Exception ex) { error = error ?? ex; form.Close(); }
                    }));
                };
                timer.Start();
                call();
            }
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
            Xunit.Assert.Equal(answers.Length, next);
        }

        /// <summary>The text of a Mono MessageBox.</summary>
        public static string MessageText(Form box) =>
            (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);

        /// <summary>Every control inside the given one, each before its own children.</summary>
        public static System.Collections.Generic.IEnumerable<Control> All(this Control control) =>
            control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(c.All()));

        /// <summary>Handles the message queue for ms milliseconds, or until done says so.</summary>
        public static void Pump(int ms, Func<bool> done = null)
        {
            for (var end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end && !(done?.Invoke() ?? false); System.Threading.Thread.Sleep(5)) Application.DoEvents();
        }

        /// <summary>Runs call and hands back the exceptions that Windows Forms caught meanwhile and raised as
        /// Application.ThreadException.</summary>
        public static System.Collections.Generic.List<Exception> ThreadErrors(Action call)
        {
            var errors = new System.Collections.Generic.List<Exception>();
            System.Threading.ThreadExceptionEventHandler onError = (s, e) => errors.Add(e.Exception);
            Application.ThreadException += onError;
            try { call(); }
            finally { Application.ThreadException -= onError; }
            return errors;
        }

        public static T Find<T>(this Control form, string name) where T : Control => (T)form.Controls.Find(name, true)[0];

        /// <summary>Scratch folders live under one temp folder, emptied when a run starts.</summary>
        static readonly string Scratch = Path.Combine(Path.GetTempPath(), "prinotix-tests");

        static Dialogs()
        {
            if (Directory.Exists(Scratch)) Directory.Delete(Scratch, true);
        }

        public static string NewFolder() => Directory.CreateDirectory(Path.Combine(Scratch, Path.GetRandomFileName())).FullName;
    }
}
