/*
 * Split button whose drop-down, with AdditionalArrowMode on, opens and closes only through its own
 * Click. The click handler sets _byClick around ShowDropDown or Close, and the Opening handler
 * cancels any opening made without that flag. Closing is cancelled while the pointer is over the
 * button outside a click, and on an item click when CloseByItemClick is off.
 */
using System;
using System.Windows.Forms;

namespace Prinotix.Fusion
{
	public class ToolStripSplitButtonEx : ToolStripSplitButton
	{
		private bool _isInit;
		private bool _isShowed;
		private bool _byClick;

		public ToolStripSplitButtonEx()
		{
			CloseByItemClick = true;
		}

		public bool AdditionalArrowMode { get; set; }

		public bool CloseByItemClick { get; set; }

		protected override void OnDropDownClosed(EventArgs e)
		{
			base.OnDropDownClosed(e);
			if (DropDown != null)
				DropDown.Close();
		}

		protected override void OnOwnerChanged(EventArgs e)
		{
			base.OnOwnerChanged(e);
			if (DropDown != null && !_isInit)
			{
				// _isInit attaches the handlers once, on the first owner change that finds a
				// drop-down.
				_isInit = true;
				DropDown.Closing += DropDown_Closing;
				this.Click += OnClick;
				DropDown.Opening += DropDown_Opening;
			}
		}

		protected override void OnDropDownShow(EventArgs e)
		{
			if (!_isShowed)
			{
				_isShowed = true;
				DropDown.Show(DropDownLocation);
				DropDown.Close();
				DropDown.Show(DropDownLocation);
				base.OnDropDownShow(e);
			}
			else
				base.OnDropDownShow(e);
		}

		private void OnClick(object sender, EventArgs e)
		{
			if (Owner == null || !AdditionalArrowMode)
				return;
			_byClick = true;
			if (DropDown.Visible)
				DropDown.Close();
			else
			{
				System.Diagnostics.Debug.WriteLine(DropDownLocation);
				// An empty drop-down is shown and closed once before the real show.
				if (DropDown.Items.Count == 0)
				{
					ShowDropDown();
					DropDown.Close();
				}
				ShowDropDown();
			}
			_byClick = false;
		}

		private void DropDown_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (Owner == null || !AdditionalArrowMode)
				return;
			e.Cancel = !_byClick;
		}

		private void DropDown_Closing(object sender, ToolStripDropDownClosingEventArgs e)
		{
			if (Owner == null || !AdditionalArrowMode)
				return;
			e.Cancel = (!CloseByItemClick && e.CloseReason == ToolStripDropDownCloseReason.ItemClicked) ||
				(Bounds.Contains(Owner.PointToClient(Control.MousePosition)) && !_byClick);
		}
	}
}
