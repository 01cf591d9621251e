/*
 * Extends ListView with items that carry their own list of child controls, and adds keyboard and
 * mouse behaviour. ListItemWithControls owns a ListItemControlCollection that keeps each control's
 * Parent pointing at the item that holds it, and cloning an item copies its controls.
 * ListViewExtended wraps Left/Right across rows in large-icon view and offers optional type-ahead
 * selection by prefix or '*' wildcard, with a two-second reset. It also tracks the item whose
 * active control lies under the mouse, so hover changes repaint only the affected item bounds. Hit
 * tests go through GetHitTest, which turns failures into an empty result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Prinotix.Sweep.ScrollControls;

namespace Prinotix.Sweep
{
    /// <summary>
    /// A list item that owns a collection of child controls plus size and state flags; every
    /// constructor creates that collection.
    /// </summary>
    public class ListItemWithControls : ListViewItem
    {
        public ListItemWithControls(string text) : base(text)
        {
            ItemControls = new ListItemControlCollection(this);
        }

        public ListItemWithControls(string[] subItems) : base(subItems)
        {
            ItemControls = new ListItemControlCollection(this);
        }

        public ListItemWithControls() : this(string.Empty)
        {
        }

        public bool IsFilled { get; set; }

        public float Width { get; set; }

        public float Height { get; set; }

        public ListItemControlCollection ItemControls { get; private set; }

        public bool Missing { get; set; }

        public override object Clone()
        {
            // Empties the clone's control collection and refills it with clones of this item's
            // controls, copying each control's Anchor across after its Clone call.
            var item = (ListItemWithControls)base.Clone();
            item.ItemControls.Clear();
            foreach (var itemCtrl in ItemControls)
            {
                var clonedCtrl = itemCtrl.Clone();
                clonedCtrl.Anchor = itemCtrl.Anchor;
                item.ItemControls.Add(clonedCtrl);
            }

            return item;
        }

        /// <summary>
        /// Ordered list of one item's controls that keeps each control's Parent in step: Add takes
        /// a control out of its previous item and sets Parent to the owner, and Remove clears
        /// Parent when it still points at the owner.
        /// </summary>
        [ListBindable(false)]
        [ComVisible(false)]
        public sealed class ListItemControlCollection : IList<ListItemControl>
        {
            private readonly ListItemWithControls _owner;
            private readonly List<ListItemControl> _innerList;

            internal ListItemControlCollection(ListItemWithControls owner)
            {
                _innerList = new List<ListItemControl>();
                _owner = owner;
            }

            public void Add(ListItemControl value)
            {
                // Null controls and controls already in this collection are ignored.
                if (value == null || _innerList.Contains(value))
                    return;

                // Through Add, a control moves between items rather than being shared: it leaves
                // its previous item's collection before joining this one.
                if (value.Parent != null)
                    value.Parent.ItemControls.Remove(value);

                _innerList.Add(value);
                value.Parent = _owner;
            }

            public ListItemControl GetActiveControl(bool click = false)
            {
                // Returns the first control in list order that is not flagged Simple and reports
                // the mouse over it, passing click through to IsMouseOver; null when none
                // qualifies.
                return _innerList.FirstOrDefault(ctrl =>
                    !ctrl.Type.HasFlag(ItemControlType.Simple) && ctrl.IsMouseOver(click));
            }

            [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
            public void AddRange(ListItemControl[] controls)
            {
                if (controls == null)
                    return;
                foreach (var t in controls)
                    Add(t);
            }

            public void Clear()
            {
                while (_innerList.Count > 0)
                    RemoveAt(_innerList.Count - 1);
            }

            public int GetChildIndex(ListItemControl child)
            {
                return _innerList.IndexOf(child);
            }

            private bool IsValidIndex(int index)
            {
                return (index >= 0) && (index < _innerList.Count);
            }

            public void Remove(ListItemControl value)
            {
                //Don't recurse
                var item = value;

                // Parent is cleared only while it still points at this owner, so a control that
                // has already moved to another item keeps its new Parent.
                if ((item != null) && (item.Parent == _owner))
                    item.Parent = null;
                _innerList.Remove(item);
            }

            public void RemoveAt(int index)
            {
                // make sure the index is valid
                var item = _innerList[index];

                _innerList.RemoveAt(index);
            }

            #region IList<ListItemControl> Members

            public ListItemWithControls Owner => _owner;

            public int IndexOf(ListItemControl item)
            {
                return _innerList.IndexOf(item);
            }

            public void Insert(int index, ListItemControl item)
            {
                _innerList.Insert(index, item);
            }

            public ListItemControl this[int index]
            {
                get
                {
                    if (index < 0 || index >= _innerList.Count)
                        throw new ArgumentOutOfRangeException(nameof(index));
                    return _innerList[index];
                }
                set => _innerList[index] = value;
            }

            #endregion

            #region ICollection<ListItemControl> Members

            public bool Contains(ListItemControl item)
            {
                return _innerList.Contains(item);
            }

            public void CopyTo(ListItemControl[] array, int arrayIndex)
            {
                _innerList.CopyTo(array, arrayIndex);
            }

            public int Count => _innerList.Count;

            public bool IsReadOnly => false;

            bool ICollection<ListItemControl>.Remove(ListItemControl item)
            {
                return _innerList.Remove(item);
            }

            #endregion

            #region IEnumerable<ListItemControl> Members

            public IEnumerator<ListItemControl> GetEnumerator()
            {
                return _innerList.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return _innerList.GetEnumerator();
            }

            #endregion
        }
    }

    /// <summary>
    /// List view adding row wrapping for arrow keys in large-icon view, optional keyboard
    /// type-ahead, and hover tracking for item controls.
    /// </summary>
    public class ListViewExtended : ScrollListView
    {
        private bool _selectByKeyBoard;
        /// <summary>
        /// Environment.TickCount of the last accepted search key; 0 means no search is running and
        /// no timeout is checked.
        /// </summary>
        private int _lastKeysPressTime;

        public ListViewExtended()
        {
            KeyDown += ListViewExtended_KeyDown;
        }

        [DefaultValue(false)]
        public bool SelectByKeyBoard
        {
            get => _selectByKeyBoard;
            set
            {
                if (_selectByKeyBoard == value)
                    return;

                _selectByKeyBoard = value;

                if (_selectByKeyBoard)
                {
                    // Removing before adding keeps the KeyPress handler attached only once, even
                    // if it was already present.
                    KeyPress -= ListViewExtended_KeyPress;
                    KeyPress += ListViewExtended_KeyPress;
                }
                else
                {
                    KeyPress -= ListViewExtended_KeyPress;
                }
            }
        }

        private void ListViewExtended_KeyDown(object sender, KeyEventArgs e)
        {
            // Arrow keys keep their default behaviour while labels are editable.
            if (LabelEdit)
                return;

            // Only a single selection in LargeIcon view with LargeHImageList set is handled here;
            // every other case falls through to the default arrow handling.
            if (View == System.Windows.Forms.View.LargeIcon && SelectedIndices.Count == 1)
                // horizontal
                if (LargeHImageList != null)
                {
                    if (e.KeyCode == Keys.Right)
                    {
                        var currentSelIndex = SelectedIndices[0];
                        // Right wraps to the next item when the current one reaches the row's
                        // right edge. With a 32-pixel image width and a client right of 500, an
                        // item ending at 480 passes the 468 threshold, so selection moves to the
                        // next index.
                        if (currentSelIndex > 0)
                        {
                            var nextIndexItem = currentSelIndex + 1;
                            if (Items.Count > nextIndexItem)
                                if (Items[currentSelIndex].Bounds.Right >
                                    ClientRectangle.Right - LargeHImageList.ImageSize.Width)
                                {
                                    e.Handled = true;
                                    SetItemSelected(nextIndexItem, currentSelIndex);
                                }
                        }
                    }
                    else if (e.KeyCode == Keys.Left)
                    {
                        var currentSelIndex = SelectedIndices[0];
                        var nextIndexItem = currentSelIndex - 1;
                        // Left moves to the previous item when the current one starts less than
                        // one image width from the left edge.
                        if (nextIndexItem >= 0)
                            if (Items[currentSelIndex].Bounds.X < LargeHImageList.ImageSize.Width)
                            {
                                e.Handled = true;
                                SetItemSelected(nextIndexItem, currentSelIndex);
                            }
                    }
                }
        }

        private void SetItemSelected(int newIndex, int currentIindex)
        {
            // The old selection is cleared first; if newIndex is past the end, the method returns
            // here with nothing selected.
            SelectedIndices.Clear();
            if (Items.Count <= newIndex)
                return;
            Items[newIndex].Selected = true;
            Items[newIndex].Focused = true;

            // The old item is deselected and unfocused explicitly so that focus follows the new
            // selection.
            Items[currentIindex].Selected = false;
            Items[currentIindex].Focused = false;

            SelectedIndices.Add(newIndex);

            // Scrolls only when the new item is not fully inside the client area.
            if (!ClientRectangle.Contains(Items[newIndex].Bounds))
                Items[newIndex].EnsureVisible();
        }

        /// <summary>
        /// Type-ahead buffer holding every character typed since the last reset; its length is not
        /// capped.
        /// </summary>
        private string _last3Keys = string.Empty;

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);

            // A focus change starts a fresh search, so keys typed before leaving the control are
            // not joined with later ones.
            _last3Keys = string.Empty;
            _lastKeysPressTime = 0;
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);

            _last3Keys = string.Empty;
            _lastKeysPressTime = 0;
        }

        private void ListViewExtended_KeyPress(object sender, KeyPressEventArgs e)
        {
            var list = (ListView)sender;

            // cannot use when edit single 
            if (list.LabelEdit)
                return;

            // Any Ctrl or Alt combination is treated as a command rather than search input, and it
            // restarts the search. Shift only types capitals and '*'.
            if (ModifierKeys.HasFlag(Keys.Control) || ModifierKeys.HasFlag(Keys.ControlKey) ||
                ModifierKeys.HasFlag(Keys.LControlKey) || ModifierKeys.HasFlag(Keys.RControlKey) ||
                ModifierKeys.HasFlag(Keys.Alt))
            {
                _last3Keys = string.Empty;
                _lastKeysPressTime = 0;
                return;
            }

            // Only letters, digits, separator characters and '*' take part; any other key ends the
            // search. These are also the only characters that reach the regular expression below,
            // where only '*' is turned into pattern syntax.
            if (!char.IsLetterOrDigit(e.KeyChar) && !char.IsSeparator(e.KeyChar) && e.KeyChar != '*')
            {
                _last3Keys = string.Empty;
                _lastKeysPressTime = 0;
                return;
            }

            var KEYS_PRESS_TIME_CHECK = 2000;
            // A pause longer than 2000 ms between keys starts a new search. Typing 'ab' quickly
            // looks for items starting with 'ab', while 'a', a three-second pause and then 'b'
            // looks for 'b'.
            if (_lastKeysPressTime > 0 && Environment.TickCount - _lastKeysPressTime > KEYS_PRESS_TIME_CHECK)
            {
                _last3Keys = string.Empty;
            }

            // From here on the key is consumed, so the default key handling does not also act on
            // it.
            e.Handled = true;
            _lastKeysPressTime = Environment.TickCount;

            if (_last3Keys.Length == 0)
            {
                // A leading space or other separator is swallowed without starting a search and
                // leaves the timer cleared.
                if (char.IsSeparator(e.KeyChar) || e.KeyChar == ' ')
                {
                    _lastKeysPressTime = 0;
                    return;
                }

                _last3Keys = e.KeyChar.ToString();
            }
            else
            {
                _last3Keys += e.KeyChar.ToString();
            }


            // A typed '*' only extends the buffer, and the search waits for the next key; for
            // example 'a*' searches once 'c' makes it 'a*c'.
            if (_last3Keys.Length > 0 && e.KeyChar != '*')
            {
                list.SelectedIndices.Clear();

                var wildCardSearch = _last3Keys.Contains("*");
                Regex regex = null;
                if (wildCardSearch)
                {
                    // A double star is merged into one, and each '*' becomes '.*'. The pattern is
                    // unanchored and case-insensitive, so 'a*c' becomes 'a.*c' and matches any
                    // text with an 'a' followed later by a 'c'.
                    _last3Keys = _last3Keys.Replace("**", "*");
                    regex = new Regex(_last3Keys.Replace("*", ".*"), RegexOptions.IgnoreCase);
                }

                var lastIndexFound = -1;
                // Items are scanned in order. Without MultiSelect only the first match is
                // selected; with it every match is selected, and the last one is kept for
                // scrolling.
                for (var index = 0; index <= list.Items.Count - 1; index++)
                    if (wildCardSearch)
                    {
                        if (!regex.IsMatch(list.Items[index].Text))
                            continue;
                        list.Items[index].Selected = true;
                        lastIndexFound = index;
                        if (!list.MultiSelect)
                            break;
                    }
                    else
                    {
                        // Without a star, the search is a case-insensitive prefix match on the
                        // item text.
                        if (list.Items[index].Text.StartsWith(_last3Keys, StringComparison.OrdinalIgnoreCase))
                        {
                            list.Items[index].Selected = true;
                            lastIndexFound = index;
                            if (!list.MultiSelect)
                                break;
                        }
                    }

                // When nothing matched, the buffer and timer are reset, so the next key starts a
                // new search instead of extending a failed one.
                if (list.SelectedIndices.Count == 0)
                {
                    _last3Keys = string.Empty;
                    _lastKeysPressTime = 0;
                    return;
                }

                if (lastIndexFound > -1)
                    list.EnsureVisible(lastIndexFound);
            }
        }



        /// <summary>
        /// Item whose active control was last under the mouse. The getter drops an item that is
        /// still in a ListView but whose Index falls outside Items; an item with no ListView is
        /// returned unchanged.
        /// </summary>
        protected ListItemWithControls LastActiveItemControl
        {
            get
            {
                if (_lastActiveItemControl != null && _lastActiveItemControl.ListView != null)
                {
                    //  verify index
                    if (_lastActiveItemControl.Index < 0 || _lastActiveItemControl.Index >= Items.Count)
                    {
                        _lastActiveItemControl = null;
                    }
                    else
                    {
                        return _lastActiveItemControl;
                    }
                }

                return _lastActiveItemControl;
            }
            set => _lastActiveItemControl = value;
        }

        private ListItemWithControls _lastActiveItemControl;

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            // Leaving the control repaints the last tracked item's bounds and forgets it.
            if (LastActiveItemControl != null)
            {
                Invalidate(LastActiveItemControl.Bounds);
                LastActiveItemControl = null;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Repaints the bounds of the item under the pointer when it is a ListItemWithControls.
            var item = GetHitTest(e.Location).Item as ListItemWithControls;
            if (item != null)
                Invalidate(item.Bounds);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // With no items there is nothing to track, so only the base handler runs.
            if(Items == null || Items.Count == 0) {
                base.OnMouseMove(e);
                return;
            }
            try
            {
                var item = GetHitTest(e.Location).Item as ListItemWithControls;
                // Work happens only when the item under the mouse changes. The old item's bounds
                // are repainted and it is forgotten, and the new item is recorded only if one of
                // its controls is active under the mouse.
                if (!ReferenceEquals(LastActiveItemControl, item))
                {
                    if (LastActiveItemControl != null)
                    {
                        Invalidate(LastActiveItemControl.Bounds);
                        LastActiveItemControl = null;
                    }

                    if (item?.ItemControls.GetActiveControl() != null)
                    {
                        Invalidate(item.Bounds);
                        LastActiveItemControl = item;
                    }
                }
            }
            catch (Exception)
            {
            }

            // Runs after the tracking block on every path, including when an exception there was
            // caught and ignored.
            base.OnMouseMove(e);
        }


        /// <summary>
        /// A failing HitTest is turned into an empty result with no item, so callers only need to
        /// check Item for null.
        /// </summary>
        protected ListViewHitTestInfo GetHitTest(Point point)
        {
            try
            {
                return HitTest(point);
            }
            catch
            {
                return new ListViewHitTestInfo(null, null, ListViewHitTestLocations.None);
            }
        }
    }
}
