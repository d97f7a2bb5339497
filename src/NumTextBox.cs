using System;
using System.Globalization;
using System.Windows.Controls;

namespace ZenlaRia
{
    /// <summary>
    /// A text box holding a number. Text that does not parse reads as 0; the unit is shown as the
    /// box's tooltip.
    /// </summary>
    public class NumTextBox : TextBox
    {
        /// <summary>
        /// Called after every change of the text.
        /// </summary>
        public Action ValueChanged = null;

        private string m_unit = "";
        public string Unit
        {
            get => m_unit;
            set
            {
                m_unit = value;
                ToolTip = string.IsNullOrEmpty(value) ? null : value;
            }
        }

        public double Value
        {
            get
            {
                double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double value);
                return value;
            }
            set => Text = value.ToString(CultureInfo.CurrentCulture);
        }

        public NumTextBox()
        {
            Text = "0";
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            ValueChanged?.Invoke();
        }
    }
}
