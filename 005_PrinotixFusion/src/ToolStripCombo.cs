/*
 * Hosts a ComboBoxEx in a tool strip or status strip and exposes its selection, items and tab
 * index. The combo box's SelectedIndexChanged is forwarded as this item's own event. The control
 * is created before the base constructor runs and is reached through the ComboBox cast.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.ComponentModel.Design;
using Prinotix.Sweep;


namespace Prinotix.Fusion
{
	[DesignerCategory("code")]
	[ToolStripItemDesignerAvailability(ToolStripItemDesignerAvailability.ToolStrip | ToolStripItemDesignerAvailability.StatusStrip)]
	public class ToolStripCombo : ToolStripControlHost
	{
		public ToolStripCombo()
			: base(CreateControlInstance())
		{
		}

		private static Control CreateControlInstance()
		{
			return new ComboBoxEx { AutoSize = false, Height = 16, Dock = DockStyle.Fill };
		}

		public override bool Focused
		{
			get { return ComboBox != null && ComboBox.Focused; }
		}

		private ComboBox ComboBox
		{
			get
			{
				// Null when the hosted control is not a ComboBox, in which case the setters do
				// nothing.
				return Control as ComboBox;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public object SelectedItem
		{
			get 
			{
				return ComboBox.SelectedItem; 
			}
			set
			{
				if(ComboBox!=null)ComboBox.SelectedItem =value;
			}
		}

		public int SelectedIndex
		{
			get
			{
				return ComboBox.SelectedIndex;
			}
			set
			{
				if (ComboBox != null)ComboBox.SelectedIndex = value;
			}
		}

		public ComboBox.ObjectCollection Items
		{
			get
			{
				return ComboBox.Items;
			}
		}

		public int TabIndex
		{
			get
			{
				return ComboBox.TabIndex;
			}
			set
			{
				if (ComboBox != null) ComboBox.TabIndex = value;
			}
		}

		protected override void OnSubscribeControlEvents(Control control)
		{
			base.OnSubscribeControlEvents(control);

			// A hosted control that is not a ComboBox is rejected with an exception, as its
			// selection event could not be forwarded.
			if (ComboBox != null)
			{
				ComboBox.SelectedIndexChanged += new EventHandler(comboBox_IndexChanged);
			}
			else
				throw new NullReferenceException("ComboBox");
		}

		protected override void OnUnsubscribeControlEvents(Control control)
		{
			base.OnUnsubscribeControlEvents(control);

			if (ComboBox != null)
			{
				ComboBox.SelectedIndexChanged -= new EventHandler(comboBox_IndexChanged);
			}
		}

		private void comboBox_IndexChanged(object sender, EventArgs e)
		{
			// The combo box, not this item, is passed on as sender.
			if (SelectedIndexChanged != null) SelectedIndexChanged(sender,e);
		}
		
		public event EventHandler SelectedIndexChanged;

		
	}
}
