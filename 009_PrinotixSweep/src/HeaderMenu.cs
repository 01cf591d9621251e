/*
 * Keeps an ordered list of header menu items, each with a caption, an optional drop-down and a
 * Click event. When the owning form is deactivated, it closes every item's open drop-down. Items
 * can be added one at a time or in batches, and are read back through a read-only view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Forms;

namespace Prinotix.Sweep
{
    public sealed class HeaderMenu
    {
        private readonly List<HeaderMenuItem> _headerMenuItems;

        public HeaderMenu(Form owner)
        {
            _headerMenuItems = new List<HeaderMenuItem>();
            Enabled = true;
            // Subscribing here means that switching away from the form closes any drop-down still
            // open.
            owner.Deactivate += Form_Deactivate;
        }

        private void Form_Deactivate(object sender, EventArgs e)
        {
            foreach (var item in _headerMenuItems)
            {
                // Items added through AddItem(HeaderMenuItem) or AddItems may be null or have no
                // drop-down, so both cases are skipped.
                if (item?.DropDown != null)
                    item.DropDown.Close();
            }
        }

        public HeaderMenuItem AddItem(string text)
        {
            var hmi = new HeaderMenuItem();
            hmi.Text = text;
            _headerMenuItems.Add(hmi);
            return hmi;
        }

        public void AddItem(HeaderMenuItem item)
        {
            _headerMenuItems.Add(item);
        }

        public void AddItems(IEnumerable<HeaderMenuItem> items, bool clear = false)
        {
            // With clear set, the new items replace the list instead of being appended.
            if (clear)
                _headerMenuItems.Clear();

            _headerMenuItems.AddRange(items);
        }

        public ReadOnlyCollection<HeaderMenuItem> Items => _headerMenuItems.AsReadOnly();

        [DefaultValue(true)] public bool Enabled { get; set; }
    }

    public sealed class HeaderMenuItem : IDisposable
    {
        public HeaderMenuItem()
        {
            Text = string.Empty;
        }

        public event EventHandler Click;
        internal void OnClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }

        public HeaderMenuItem(string text, ToolStripDropDown dropdown = null)
        {
            Text = text;
            DropDown = dropdown;
        }

        public string Text { get; set; }
        public ToolStripDropDown DropDown { get; set; }
        public override string ToString()
        {
            return $"{base.ToString()}: {Text} {DropDown}";
        }

        public void Dispose()
        {

            // Disposing the item also disposes its drop-down, so one drop-down should not be
            // handed to two items.
            DropDown?.Dispose();

        }
    }
}
