/*
 * Hosts a TrackBar in a tool strip or status strip and passes its value, range, step sizes, ticks
 * and tab index through to it. The track bar's ValueChanged is forwarded as this item's own event.
 * Each setter does nothing when the hosted control is not a TrackBar. Value is clamped to the
 * current range before it is assigned.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.ComponentModel.Design;


namespace Prinotix.Fusion
{
	[DesignerCategory("code")]
	[ToolStripItemDesignerAvailability(ToolStripItemDesignerAvailability.ToolStrip | ToolStripItemDesignerAvailability.StatusStrip)]
	public class ToolStripTrackBar : ToolStripControlHost
	{
		public ToolStripTrackBar()
			: base(CreateControlInstance())
		{
		}

		private static Control CreateControlInstance()
		{
			// AutoSize is turned off so the track bar keeps the 16-pixel height instead of its own
			// default height.
			return new TrackBar { AutoSize = false, Height = 16, Dock = DockStyle.Fill };
		}

		public override bool Focused
		{
			// Reports the hosted track bar's focus rather than the item's own.
			get { return TrackBar != null && TrackBar.Focused; }
		}

		private TrackBar TrackBar
		{
			get
			{
				return Control as TrackBar;
			}
		}

		[DefaultValue(0)]
		public int Value
		{
			get
			{
				return TrackBar.Value;
			}
			set
			{
				if (TrackBar == null)
					return;
				// Clamping avoids the exception TrackBar.Value throws outside its range. With
				// Minimum 0 and Maximum 10, 15 becomes 10 and −3 becomes 0.
				if (value > TrackBar.Maximum)
					value = TrackBar.Maximum;
				if (value < TrackBar.Minimum)
					value = TrackBar.Minimum;
				TrackBar.Value = value;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public int Minimum
		{
			get
			{
				return TrackBar.Minimum;
			}
			// Set the range before Value, because the track bar moves its Value into a new range
			// when Minimum or Maximum changes.
			set
			{
				if (TrackBar != null)
					TrackBar.Minimum = value;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public int Maximum
		{
			get
			{
				return TrackBar.Maximum;
			}
			set
			{
				if (TrackBar != null)
					TrackBar.Maximum = value;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public int SmallChange
		{
			get
			{
				return TrackBar.SmallChange;
			}
			set
			{
				if (TrackBar != null)
					TrackBar.SmallChange = value;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public int LargeChange
		{
			get
			{
				return TrackBar.LargeChange;
			}
			set
			{
				if (TrackBar != null)
					TrackBar.LargeChange = value;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public int TickFrequency
		{
			get
			{
				return TrackBar.TickFrequency;
			}
			set
			{
				if (TrackBar != null)
					TrackBar.TickFrequency = value;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public TickStyle TickStyle
		{
			get
			{
				return TrackBar.TickStyle;
			}
			set
			{
				if (TrackBar != null)
					TrackBar.TickStyle = value;
			}
		}

		public int TabIndex
		{
			get
			{
				return TrackBar.TabIndex;
			}
			set
			{
				if (TrackBar != null)
					TrackBar.TabIndex = value;
			}
		}

		protected override void OnSubscribeControlEvents(Control control)
		{
			base.OnSubscribeControlEvents(control);

			TrackBar trackBar = control as TrackBar;
			// A hosted control that is not a TrackBar is rejected with an exception, as its
			// ValueChanged could not be hooked.
			if (trackBar != null)
			{
				trackBar.ValueChanged += new EventHandler(trackBar_ValueChanged);
			}
			else
				throw new NullReferenceException("trackBar");
		}

		protected override void OnUnsubscribeControlEvents(Control control)
		{
			base.OnUnsubscribeControlEvents(control);

			TrackBar trackBar = control as TrackBar;
			if (trackBar != null)
			{
				// Removing a new delegate to the same method drops the earlier subscription.
				trackBar.ValueChanged -= new EventHandler(trackBar_ValueChanged);
			}
		}

		private void trackBar_ValueChanged(object sender, EventArgs e)
		{
			// The track bar, not this item, is passed on as sender.
			if (ValueChanged != null) ValueChanged(sender, e);
		}

		public event EventHandler ValueChanged;


	}
}
