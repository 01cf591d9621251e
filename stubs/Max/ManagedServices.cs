// Stand-in for the 3ds Max host assembly ManagedServices: only the members the product calls.
// It runs no scene and no script: each script it is given is written to standard output as
// "maxscript: <script>" and kept in Scripts, and every query answers the plain default of its type.
using System;
using System.Collections.Generic;

namespace ManagedServices
{
    public static class MaxscriptSDK
    {
        public enum ScriptSource
        {
            Embedded,
            MaxScript,
            NonEmbedded
        }

        const int Kept = 100;

        /// <summary>The scripts given so far, oldest first; the last <see cref="Kept"/> are kept.</summary>
        public static readonly List<string> Scripts = new List<string>();

        static void Take(string script)
        {
            Console.WriteLine("maxscript: " + script);
            lock (Scripts)
            {
                Scripts.Add(script);
                if (Scripts.Count > Kept)
                    Scripts.RemoveAt(0);
            }
        }

        public static ValueType ExecuteFloatMaxscriptQuery(string script) { Take(script); return 0f; }
        public static ValueType ExecuteFloatMaxscriptQuery(string script, ScriptSource source) => ExecuteFloatMaxscriptQuery(script);
        public static bool ExecuteMaxscriptCommand(string script) { Take(script); return true; }
        public static bool ExecuteMaxscriptCommand(string script, ScriptSource source) => ExecuteMaxscriptCommand(script);
        public static string ExecuteStringMaxscriptQuery(string script) { Take(script); return string.Empty; }
        public static string ExecuteStringMaxscriptQuery(string script, ScriptSource source) => ExecuteStringMaxscriptQuery(script);
        public static int ExecuteIntMaxscriptQuery(string script) { Take(script); return 0; }
        public static int ExecuteIntMaxscriptQuery(string script, ScriptSource source) => ExecuteIntMaxscriptQuery(script);
        public static bool ExecuteBooleanMaxscriptQuery(string script) { Take(script); return false; }
        public static bool ExecuteBooleanMaxscriptQuery(string script, ScriptSource source) => ExecuteBooleanMaxscriptQuery(script);
    }

    public static class AppSDK
    {
        /// <summary>No host window here.</summary>
        public static IntPtr GetMaxHWND() => IntPtr.Zero;
    }

    public class MaxNotificationEventArgs : EventArgs
    {
    }

    /// <summary>Listens for a host notification code; the stand-in host never raises one.</summary>
    public class MaxNotificationListener : IDisposable
    {
        public MaxNotificationListener(int notificationCode)
        {
            NotificationCode = notificationCode;
        }

        public int NotificationCode { get; }

#pragma warning disable CS0067
        public event EventHandler<MaxNotificationEventArgs> NotificationRaised;
#pragma warning restore CS0067

        public void Dispose()
        {
        }
    }
}
