/*
 * Two tool strip hosts, one around a ComboBoxEx and one around a TrackBar. Each is built by a
 * static factory whose control is passed to the base constructor, with height 16 and fill docking.
 * Each host exposes chosen properties of its control and re-raises the control's change event. The
 * handler is attached when the base subscribes control events and detached on unsubscribe. Setters
 * do nothing when the hosted control is not the expected type, while getters read it directly.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Prinotix.Sweep
{
    [DesignerCategory("code")]
    [ToolStripItemDesignerAvailability(ToolStripItemDesignerAvailability.ToolStrip | ToolStripItemDesignerAvailability.StatusStrip)]
    public class ToolStripCombo : ToolStripControlHost
    {
        public ToolStripCombo() : base(CreateControlInstance())
        {
        }

        /// <summary>
        /// Static because it runs as the base constructor argument, before the instance exists.
        /// </summary>
        static Control CreateControlInstance()
        {
            return new ComboBoxEx()
                   {
                       AutoSize = false,
                       Height = 16, 
                       Dock = DockStyle.Fill
                   };
        }

        /// <summary>
        /// Reports the hosted combo box's focus, and false when the hosted control is not a
        /// ComboBox.
        /// </summary>
        public override bool Focused
        {
            get { return ComboBox != null && ComboBox.Focused; }
        }

        /// <summary>
        /// Null whenever the hosted control is not a ComboBox.
        /// </summary>
        ComboBox ComboBox
        {
            get { return Control as ComboBox; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public object SelectedItem
        {
            get { return ComboBox.SelectedItem; }
            set
            {
                if (ComboBox != null)
                {
                    ComboBox.SelectedItem = value;
                }
            }
        }

        public int SelectedIndex
        {
            get { return ComboBox.SelectedIndex; }
            set
            {
                if (ComboBox != null)
                {
                    ComboBox.SelectedIndex = value;
                }
            }
        }

        public ComboBox.ObjectCollection Items
        {
            get { return ComboBox.Items; }
        }

        public int TabIndex
        {
            get { return ComboBox.TabIndex; }
            set
            {
                if (ComboBox != null)
                {
                    ComboBox.TabIndex = value;
                }
            }
        }

        protected override void OnSubscribeControlEvents(Control control)
        {
            base.OnSubscribeControlEvents(control);
            if (ComboBox != null)
            {
                ComboBox.SelectedIndexChanged += comboBox_IndexChanged;
            }
            else
            {
                // The hosted control must be a ComboBox, otherwise subscribing throws.
                throw new NullReferenceException("ComboBox");
            }
        }

        protected override void OnUnsubscribeControlEvents(Control control)
        {
            base.OnUnsubscribeControlEvents(control);
            if (ComboBox != null)
            {
                ComboBox.SelectedIndexChanged -= comboBox_IndexChanged;
            }
        }


        /// <summary>
        /// The event is re-raised with the combo box as sender, not this host.
        /// </summary>
        void comboBox_IndexChanged(object sender, EventArgs e)
        {
            if (SelectedIndexChanged != null)
                SelectedIndexChanged(sender, e);
        }

        public event EventHandler SelectedIndexChanged;
    }

    [DesignerCategory("code")]
    [ToolStripItemDesignerAvailability(ToolStripItemDesignerAvailability.ToolStrip | ToolStripItemDesignerAvailability.StatusStrip)]
    public class ToolStripTrackBar : ToolStripControlHost
    {
        public ToolStripTrackBar() : base(CreateControlInstance())
        {
        }

        static Control CreateControlInstance()
        {
            return new TrackBar()
                   {
                       AutoSize = false,
                       Height = 16, 
                       Dock = DockStyle.Fill
                   };
        }

        public override bool Focused
        {
            get { return TrackBar != null && TrackBar.Focused; }
        }

        TrackBar TrackBar
        {
            get { return Control as TrackBar; }
        }

        /// <summary>
        /// The value is clamped into the track bar's range before it is assigned, because
        /// TrackBar.Value throws for values outside Minimum..Maximum. Example: with range 0..10,
        /// setting 15 stores 10 and setting -3 stores 0.
        /// </summary>
        [DefaultValue(0)]
        public int Value
        {
            get { return TrackBar.Value; }
            set
            {
                if (TrackBar == null)
                {
                    return;
                }

                if (value > TrackBar.Maximum)
                {
                    value = TrackBar.Maximum;
                }
                if (value < TrackBar.Minimum)
                {
                    value = TrackBar.Minimum;
                }

                TrackBar.Value = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int Minimum
        {
            get { return TrackBar.Minimum; }
            set
            {
                if (TrackBar != null)
                {
                    TrackBar.Minimum = value;
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int Maximum
        {
            get { return TrackBar.Maximum; }
            set
            {
                if (TrackBar != null)
                {
                    TrackBar.Maximum = value;
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int SmallChange
        {
            get { return TrackBar.SmallChange; }
            set
            {
                if (TrackBar != null)
                {
                    TrackBar.SmallChange = value;
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int LargeChange
        {
            get { return TrackBar.LargeChange; }
            set
            {
                if (TrackBar != null)
                {
                    TrackBar.LargeChange = value;
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int TickFrequency
        {
            get { return TrackBar.TickFrequency; }
            set
            {
                if (TrackBar != null)
                {
                    TrackBar.TickFrequency = value;
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public TickStyle TickStyle
        {
            get { return TrackBar.TickStyle; }
            set
            {
                if (TrackBar != null)
                {
                    TrackBar.TickStyle = value;
                }
            }
        }

        public int TabIndex
        {
            get { return TrackBar.TabIndex; }
            set
            {
                if (TrackBar != null)
                {
                    TrackBar.TabIndex = value;
                }
            }
        }

        protected override void OnSubscribeControlEvents(Control control)
        {
            base.OnSubscribeControlEvents(control);
            // Unlike the combo host, this checks the control passed in rather than the Control
            // property.
            TrackBar trackBar = control as TrackBar;
            if (trackBar != null)
            {
                trackBar.ValueChanged += trackBar_ValueChanged;
            }
            else
            {
                // The hosted control must be a TrackBar, otherwise subscribing throws.
                throw new NullReferenceException("trackBar");
            }
        }

        protected override void OnUnsubscribeControlEvents(Control control)
        {
            base.OnUnsubscribeControlEvents(control);
            TrackBar trackBar = control as TrackBar;
            if (trackBar != null)
            {
                trackBar.ValueChanged -= trackBar_ValueChanged;
            }
        }

        /// <summary>
        /// The event is re-raised with the track bar as sender, not this host.
        /// </summary>
        void trackBar_ValueChanged(object sender, EventArgs e)
        {
            if (ValueChanged != null)
                ValueChanged(sender, e);
        }

        public event EventHandler ValueChanged;
    }
}
