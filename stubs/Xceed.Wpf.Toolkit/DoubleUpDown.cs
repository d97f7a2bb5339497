// Stand-in for Xceed.Wpf.Toolkit.DoubleUpDown: a text box for a double? Value with up/down
// buttons (and the Up/Down keys); the text is shown with FormatString.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    [TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_Up", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_Down", Type = typeof(ButtonBase))]
    public class DoubleUpDown : Control
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(double?), typeof(DoubleUpDown),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public static readonly DependencyProperty FormatStringProperty =
            DependencyProperty.Register(nameof(FormatString), typeof(string), typeof(DoubleUpDown),
                new FrameworkPropertyMetadata(string.Empty, (d, e) => ((DoubleUpDown)d).ShowValue()));

        public static readonly RoutedEvent ValueChangedEvent =
            EventManager.RegisterRoutedEvent(nameof(ValueChanged), RoutingStrategy.Bubble,
                typeof(RoutedPropertyChangedEventHandler<object>), typeof(DoubleUpDown));

        // How much one up/down step changes the value.
        private const double Step = 1.0;

        private TextBox m_text_box;
        private ButtonBase m_up;
        private ButtonBase m_down;

        static DoubleUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DoubleUpDown), new FrameworkPropertyMetadata(typeof(DoubleUpDown)));
        }

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public string FormatString
        {
            get { return (string)GetValue(FormatStringProperty); }
            set { SetValue(FormatStringProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (m_text_box != null)
            {
                m_text_box.PreviewKeyDown -= TextBox_PreviewKeyDown;
                m_text_box.LostKeyboardFocus -= TextBox_LostKeyboardFocus;
            }
            if (m_up != null)
                m_up.Click -= Up_Click;
            if (m_down != null)
                m_down.Click -= Down_Click;

            m_text_box = GetTemplateChild("PART_TextBox") as TextBox;
            m_up = GetTemplateChild("PART_Up") as ButtonBase;
            m_down = GetTemplateChild("PART_Down") as ButtonBase;

            if (m_text_box != null)
            {
                m_text_box.PreviewKeyDown += TextBox_PreviewKeyDown;
                m_text_box.LostKeyboardFocus += TextBox_LostKeyboardFocus;
            }
            if (m_up != null)
                m_up.Click += Up_Click;
            if (m_down != null)
                m_down.Click += Down_Click;
            ShowValue();
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (DoubleUpDown)d;
            box.ShowValue();
            box.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }

        private string FormattedValue => Value?.ToString(FormatString, CultureInfo.CurrentCulture) ?? string.Empty;

        private void ShowValue()
        {
            if (m_text_box != null)
                m_text_box.Text = FormattedValue;
        }

        // Takes edited text as the value: empty text clears it, text that is no number is
        // replaced by the current value again. Unedited text keeps the unrounded value.
        private void CommitText()
        {
            if (m_text_box == null || m_text_box.Text == FormattedValue)
                return;
            string text = m_text_box.Text.Trim();
            if (text.Length == 0)
                Value = null;
            else if (double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out double value))
                Value = value;
            ShowValue();
        }

        private void StepBy(double delta)
        {
            CommitText();
            Value = (Value ?? 0.0) + delta;
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    CommitText();
                    e.Handled = true;
                    break;
                case Key.Up:
                    StepBy(Step);
                    e.Handled = true;
                    break;
                case Key.Down:
                    StepBy(-Step);
                    e.Handled = true;
                    break;
            }
        }

        private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            CommitText();
        }

        private void Up_Click(object sender, RoutedEventArgs e)
        {
            StepBy(Step);
        }

        private void Down_Click(object sender, RoutedEventArgs e)
        {
            StepBy(-Step);
        }
    }
}
