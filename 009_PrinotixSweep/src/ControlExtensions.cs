/*
 * Coalesces repaint requests and bundles common WinForms chores: cross-thread calls, pausing
 * redraw, theming tool strips and walking control trees. InvalidateDelay queues a control in a
 * shared static list. A 100 ms timer drains that list and calls Invalidate on each control's UI
 * thread through InvokeIfNeeded, so several requests inside one tick cause one repaint. The timer
 * and the list are shared by every control in the process. SuspendDrawing and ResumeDrawing are
 * meant to be called as a pair around bulk updates.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Timers;
using System.Windows.Forms;
namespace Prinotix.Sweep
{
    public static class ControlExtensions
    {
        private const int T_INTERVAL = 100;
        /// <summary>
        /// The 5 ms starting interval is below T_INTERVAL, and InvalidateDelay reads that as "timer
        /// not yet wired".
        /// </summary>
        private static System.Timers.Timer _invalidateTimer = new System.Timers.Timer(5.0);
        /// <summary>
        /// Pending controls; touched both by callers and by the timer's Elapsed handler, which runs
        /// off the UI thread.
        /// </summary>
        private static readonly ThreadSafeList<Control> _timerControls = new ThreadSafeList<Control>();
        public static void InvalidateDelay(this Control control)
        {
            if (_invalidateTimer == null)
                _invalidateTimer = new System.Timers.Timer(5.0);
            // One-time setup: raising Interval to 100 makes this test false from then on, so the
            // Elapsed handler is attached once. A recreated timer starts at 5 ms and is wired
            // again.
            if (_invalidateTimer.Interval < T_INTERVAL)
            {
                _invalidateTimer.Interval = T_INTERVAL;
                _invalidateTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
                _invalidateTimer.AutoReset = true;
                _invalidateTimer.Enabled = true;
            }
            // Duplicates are skipped, so a control asked to repaint many times before the next
            // tick is invalidated once.
            if (control == null || control.IsDisposed || (control.Disposing || _timerControls.Contains(control)))
                return;
            _timerControls.Add(control);
        }

        /// <summary>
        /// Raised on a thread-pool thread, so every control access goes through InvokeIfNeeded.
        /// </summary>
        private static void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            if (_invalidateTimer == null)
                return;
            // Stops further ticks while the list is drained; the timer is re-enabled at the end.
            _invalidateTimer.Enabled = false;
            // Walking backwards means removing the current entry never shifts an entry that has
            // not been visited yet.
            for (int index = _timerControls.Count - 1; index >= 0; --index)
            {
                try
                {
                    Control control = _timerControls[index];
                    if (control != null && (control.IsDisposed || control.Disposing))
                    {
                        _timerControls.Remove(control);
                        continue;
                    }
                    if (_timerControls.Contains(control))
                    {
                        _timerControls.Remove(control);
                        if (control == null || control.IsDisposed || control.Disposing)
                            continue;
                        try
                        {
                            // Invoke blocks this thread until the UI thread has run the lambda.
                            // The disposal check is repeated there because the control may have
                            // been disposed while the call waited.
                            control?.InvokeIfNeeded((Action)(() =>
                            {
                                if (control.IsDisposed || control.Disposing)
                                    return;
                                control.Invalidate();
                            }));
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            if (_invalidateTimer == null)
                return;
            _invalidateTimer.Enabled = true;
        }

        /// <summary>
        /// Runs doit on the control's own thread: directly when already there, otherwise through
        /// the blocking Control.Invoke. A null or disposed control, or one with no handle yet,
        /// makes the call a silent no-op.
        /// </summary>
        public static void InvokeIfNeeded(this Control control, Action doit)
        {
            if (control == null || !control.IsHandleCreated || (control.IsDisposed || control.Disposing))
                return;
            if (control.InvokeRequired)
            {
                control?.Invoke(doit);
            }
            else
            {
                doit();
            }
        }

        /// <summary>
        /// Returns default(T) when the call is skipped, so a bool result reads false and a
        /// reference result reads null. A skipped call cannot be told apart from a real default
        /// result.
        /// </summary>
        public static T InvokeIfNeeded<T>(this Control control, Func<T> doit)
        {
            if (control == null || !control.IsHandleCreated || (control.IsDisposed || control.Disposing))
                return default(T);
            if (control.IsHandleCreated && control.InvokeRequired)
            {
                return (T)control.Invoke(doit);
            }
            return doit();
        }

        /// <summary>
        /// Same skip rules as the Action overload; arg reaches doit through Invoke's argument
        /// array.
        /// </summary>
        public static void InvokeIfNeeded<T>(this Control control, Action<T> doit, T arg)
        {
            if (control == null || !control.IsHandleCreated || (control.IsDisposed || control.Disposing))
                return;
            if (control.InvokeRequired)
            {
                control.Invoke(doit, new object[1] { arg });
            }
            else
            {
                doit(arg);
            }
        }

        /// <summary>
        /// WM_SETREDRAW with 0 stops the window from repainting until ResumeDrawing turns it back
        /// on. If the calls are not paired, the control stays frozen.
        /// </summary>
        public static void SuspendDrawing(this Control control)
        {
            if (control == null || control.IsDisposed || !control.IsHandleCreated)
                return;
            WinApi.User32.SendMessage(control.Handle, WinApi.User32.WM_SETREDRAW, 0, 0);
        }

        public static void ResumeDrawing(this Control control)
        {
            if (control == null || control.IsDisposed || !control.IsHandleCreated)
                return;
            WinApi.User32.SendMessage(control.Handle, WinApi.User32.WM_SETREDRAW, -1, 0);
            // Re-enabling redraw does not repaint what changed in the meantime, so the control and
            // its children are invalidated and Update paints them at once.
            control.Invalidate(true);
            control.Update();
        }
        /// <summary>
        /// Copies the strip's ForeColor onto every item when foreColor is true, or its BackColor
        /// otherwise, and descends into drop-downs.
        /// </summary>
        internal static void UpdateToolStripItemColors(this ToolStrip toolStrip, bool foreColor = false)
        {
            if (toolStrip == null)
                return;
            foreach (ToolStripItem toolStripItem in toolStrip.Items)
                UpdateToolStripItemColors(toolStrip, toolStripItem, foreColor);
        }

        private static void UpdateToolStripItemColors(
          ToolStrip toolStrip,
          ToolStripItem item,
          bool foreColor = false)
        {
            if (toolStrip == null || item == null)
                return;
            if (foreColor)
                item.ForeColor = toolStrip.ForeColor;
            else
                item.BackColor = toolStrip.BackColor;
            // Progress bars get fixed theme colours whatever foreColor says, overwriting the
            // colour copied just above.
            if (item is ToolStripProgressBar)
            {
                item.ForeColor = VisualStyles.ThemeColors.CheckBoxMouseOverColor;
                item.BackColor = VisualStyles.ColorTheme.GetOffsetColor(toolStrip.BackColor, 20);
            }
            else if (item is ToolStripTextBox toolStripItem)
            {
                if (toolStripItem.TextBox == null)
                    return;
                // A strip using the system renderer gives text boxes standard window colours; any
                // other renderer gives them the dark palette.
                if (toolStrip.Renderer is ToolStripSystemRenderer)
                {
                    toolStripItem.TextBox.ForeColor = SystemColors.ControlText;
                    toolStripItem.TextBox.BackColor = SystemColors.Window;
                }
                else
                {
                    toolStripItem.TextBox.ForeColor = SystemColors.ControlLightLight;
                    toolStripItem.TextBox.BackColor = VisualStyles.ThemeColors.DarkColorWindow;
                }
            }
            else if (item is ToolStripDropDownItem toolStripDropDownItem && toolStripDropDownItem.DropDown != null)
            {
                if (foreColor)
                    toolStripDropDownItem.ForeColor = toolStrip.ForeColor;
                else
                    toolStripDropDownItem.BackColor = toolStrip.BackColor;
                if (foreColor)
                    toolStripDropDownItem.DropDown.ForeColor = toolStrip.ForeColor;
                else
                    toolStripDropDownItem.DropDown.BackColor = toolStrip.BackColor;
                // The drop-down shares the strip's renderer. Its items are coloured from the
                // top-level strip, so nested menus at any depth match it.
                toolStripDropDownItem.DropDown.Renderer = toolStrip.Renderer;
                foreach (ToolStripItem dropDownItem in toolStripDropDownItem.DropDown.Items)
                    UpdateToolStripItemColors(toolStrip, dropDownItem, foreColor);
            }
        }

        /// <summary>
        /// Lazily yields descendants depth-first, with each subtree before its root: a form holding
        /// a panel with a button yields button, then panel.
        /// </summary>
        public static IEnumerable<Control> All(this Control.ControlCollection controls)
        {
            foreach (Control control in controls)
            {
                foreach (Control child in control.Controls.All())
                    yield return child;
                yield return control;
            }
        }
    }
}
