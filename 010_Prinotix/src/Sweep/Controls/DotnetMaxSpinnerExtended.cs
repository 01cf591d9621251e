/*
 * Extends the spinner so that, in world-units mode, its text box shows the value formatted by
 * MAXScript's units.formatValue and turns typed text back into a number through units.decodeValue.
 * Formatting starts from three paths: switching world units on, a notification from the Max
 * listener, and a failed decode after Enter or loss of focus, which puts the last good value back
 * into the box. Decoding runs when Enter is released or the box loses focus, and it writes the
 * result to Value. The _changing flag is the state these paths share, and it keeps one format pass
 * from starting another.
 */
using System;
using System.Windows.Forms;

using Prinotix.Sweep.MaxLayers;
using ManagedServices;
using System.Text.RegularExpressions;

namespace Prinotix.Sweep.Controls
{
    public sealed class DotnetMaxSpinnerExtended : DotnetMaxSpinner
    {
        readonly MaxNotificationListener _listener;

        public DotnetMaxSpinnerExtended()
        {
            // In design mode no listener or event handlers are attached, so the control stays
            // inert in a designer.
            if (DesignMode)
                return;

            if (!CustomControls.IsInDesignMode())
            {
                // The listener is kept in a field so that Dispose can detach the handler and
                // dispose the listener.
                _listener = new MaxNotificationListener(1);
                _listener.NotificationRaised += listener_NotificationRaised; // +listener
            }

            UseWorldUnitsValueChanged += DotnetMaxSpinnerExtended_UseWorldUnitsValueChanged; // +event UseWorldUnitsValueChanged
            TextBoxEdit.KeyUp += TextBoxEdit_KeyUp;
            TextBoxEdit.LostFocus += TextBoxEdit_LostFocus;
        }

        void DotnetMaxSpinnerExtended_UseWorldUnitsValueChanged(object sender, EventArgs e)
        {
            try
            {
                // Switching world units off detaches the notification handler.
                // listener_NotificationRaised also checks UseWorldUnits on its own.
                if (_listener != null && !UseWorldUnits)
                    _listener.NotificationRaised -= listener_NotificationRaised; // -listener

                // Turning world units on reformats the current value at once. Exceptions are
                // swallowed so a failed query cannot escape the property-change event.
                if (UseWorldUnits)
                    UnitsFormatValue();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Set while UnitsFormatValue runs. A nested call returns at once instead of issuing
        /// another query and rewriting the text again.
        /// </summary>
        private bool _changing;

        void UnitsFormatValue()
        {
            if (_changing)
                return;

            _changing = true;
            try
            {
                // FloatValue is written with the UI culture's decimal separator, because the query
                // text is built with that culture.
                string decodeValue = Maxscript.ExecuteStringMaxscriptQuery(string.Format(System.Globalization.CultureInfo.CurrentUICulture, "units.formatValue {0}", FloatValue));

                // An empty answer leads to one retry with the other decimal separator. A fresh
                // NumberFormatInfo starts from invariant settings, so a comma culture retries with
                // a dot and any other culture retries with a comma. For example, 2.5 is first sent
                // as "2,5" in a comma culture and then as "2.5".
                if (string.IsNullOrWhiteSpace(decodeValue))
                {
                    string currNumberDecimalSeparator = System.Globalization.CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator;

                    var formatInfo = new System.Globalization.NumberFormatInfo();
                    if (currNumberDecimalSeparator == ",")
                    {
                        // Only the group separator changes here, and a plain {0} float format does
                        // not write it, so the decimal separator stays the invariant dot.
                        formatInfo.NumberGroupSeparator = ".";
                    }
                    else
                    {
                        formatInfo.NumberDecimalSeparator = ",";
                    }

                    decodeValue = Maxscript.ExecuteStringMaxscriptQuery(string.Format(formatInfo, "units.formatValue {0}", FloatValue));
                }

                // The rounded text is selected so that the next keystroke replaces it.
                TextBoxEdit.Text = Round(decodeValue);
                TextBoxEdit.SelectAll();
            }
            catch (Exception e)
            {
                // The flag is cleared before rethrowing so later calls are not blocked. The
                // original error stays as the inner exception.
                _changing = false;
                throw new NullReferenceException(string.Format("-- Runtime error: Unable to format value: {0}", FloatValue), e);
            }

             _changing = false;
        }

        /// <summary>
        /// Trims the decimals of a formatted value according to its unit suffix: whole millimetres,
        /// one decimal for centimetres and two for metres. Example with a dot culture: "12.346m"
        /// loses the "m", parses to 12.346 and becomes "12.35m". Text with any other suffix, or
        /// text that does not parse in the current culture, comes back unchanged.
        /// </summary>
        string Round(string currentUnitValue)
        {
            if (string.IsNullOrWhiteSpace(currentUnitValue))
                return currentUnitValue;

            string unit = string.Empty;
            string roundFormat = string.Empty;

            // The suffix tests run in this order, and each needs a digit right before the unit, so
            // "5mm" and "5cm" never fall through to the metre case.
            if (Regex.IsMatch(currentUnitValue, @"\dmm$"))
            {
                roundFormat = "{0:0}";
                unit = "mm";
            }
            else if (Regex.IsMatch(currentUnitValue, @"\dcm$"))
            {
                roundFormat = "{0:0.#}";

                unit = "cm";
            }
            else if (Regex.IsMatch(currentUnitValue, @"\dm$"))
            {
                roundFormat = "{0:0.##}";
                unit = "m";
            }

            if (string.IsNullOrWhiteSpace(roundFormat))
                return currentUnitValue;

            // Keeps the sign, digits, commas and dots; if nothing was removed there was no unit
            // suffix, so the input is returned unchanged.
            string value = Regex.Replace(currentUnitValue, "[^0-9,,.-]", string.Empty);

            if (value == currentUnitValue)
                return currentUnitValue;

            var style = System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowLeadingSign;
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            decimal result;

            // Parsing allows only a decimal point and a leading sign, so text with group
            // separators fails and keeps its original form.
            if (decimal.TryParse(value, style, culture, out result))
            {
                currentUnitValue = string.Format(roundFormat, result) + unit;
            }
            return currentUnitValue;
        }

        string FormatDecodeValue()
        {
            // Backslashes are doubled before quotes are escaped. In the other order, the backslash
            // added before each quote would be doubled too. The result is a MAXScript string
            // literal.
            return string.Format("units.decodeValue \"{0}\"", TextBoxEdit.Text.Replace("\\", "\\\\").Replace("\"", "\\\""));
        }

        ValueType UnitsDecodeValue()
        {
            try
            {
                return Maxscript.ExecuteFloatMaxscriptQuery(FormatDecodeValue());
            }
            catch (Exception e)
            {
                // Any failure of the query is rethrown with the raw text. Both callers catch it
                // and reformat the old value.
                throw new NullReferenceException(string.Format("-- Runtime error: Unable to decode value: \"{0}\"", TextBoxEdit.Text), e);
            }
        }

        void TextBoxEdit_LostFocus(object sender, EventArgs e)
        {
            // Nothing happens while the text box is hidden.
            if (!TextBoxEdit.Visible)
                return;

            try
            {
                ValueType value = UnitsDecodeValue();
                Value = Convert.ToDecimal(value);
            }
            catch
            {
                // A decode failure restores the box to the formatted current value. A failure of
                // that step is ignored too.
                try
                {
                    UnitsFormatValue();
                }
                catch
                {
                }
            }
        }

        void TextBoxEdit_KeyUp(object sender, KeyEventArgs e)
        {
            if (!TextBoxEdit.Visible)
                return;

            // Only a bare Return completes an entry. KeyData includes modifiers, so Shift+Return
            // does not count.
            if (e.KeyData != Keys.Return)
				return;

            try
            {
                ValueType value = UnitsDecodeValue();

                // The decoded value is printed in MAXScript with the invariant culture, so it
                // always uses a dot.
                Maxscript.ExecuteMaxscriptCommand("print (val:" + Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) + ")");

                Value = Convert.ToDecimal(value);

                TextBoxEdit.SelectAll();
            }
            catch
            {
                try
                {
                    UnitsFormatValue();
                }
                catch
                {
                }

                // The key is marked handled only when decoding failed.
                e.Handled = true;
            }
        }

        void listener_NotificationRaised(object sender, MaxNotificationEventArgs e)
        {
            // Notifications are ignored unless world units are on.
            if (!UseWorldUnits)
                return;

            try
            {
                UnitsFormatValue();
            }
            catch
            {
            }
        }

        /// <summary>
        /// The listener's handler is detached before the listener is disposed, so no notification
        /// reaches a disposed control. This runs whether or not disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            //-listener
            if (_listener != null)
            {
                _listener.NotificationRaised -= listener_NotificationRaised;
                _listener.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
