// Stand-in for Xceed.Wpf.Toolkit.ColorPicker: a drop-down list of the named colours; picking one
// sets SelectedColor and raises SelectedColorChanged.
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    [TemplatePart(Name = "PART_ColorList", Type = typeof(ComboBox))]
    public class ColorPicker : Control
    {
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register(nameof(SelectedColor), typeof(Color?), typeof(ColorPicker),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        public static readonly RoutedEvent SelectedColorChangedEvent =
            EventManager.RegisterRoutedEvent(nameof(SelectedColorChanged), RoutingStrategy.Bubble,
                typeof(RoutedPropertyChangedEventHandler<Color?>), typeof(ColorPicker));

        private ComboBox m_list;
        // The entry for a colour that has no name (set from code); at most one at a time.
        private ComboBoxItem m_custom_item;
        private bool m_showing;

        static ColorPicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorPicker), new FrameworkPropertyMetadata(typeof(ColorPicker)));
        }

        public Color? SelectedColor
        {
            get { return (Color?)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<Color?> SelectedColorChanged
        {
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (m_list != null)
                m_list.SelectionChanged -= List_SelectionChanged;
            m_list = GetTemplateChild("PART_ColorList") as ComboBox;
            m_custom_item = null;
            if (m_list == null)
                return;
            m_list.Items.Clear();
            foreach (PropertyInfo property in typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static))
                m_list.Items.Add(CreateItem(property.Name, (Color)property.GetValue(null)));
            ShowSelectedColor();
            m_list.SelectionChanged += List_SelectionChanged;
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (ColorPicker)d;
            picker.ShowSelectedColor();
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<Color?>((Color?)e.OldValue, (Color?)e.NewValue, SelectedColorChangedEvent));
        }

        private static ComboBoxItem CreateItem(string name, Color color)
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(new Border
            {
                Width = 16,
                Height = 12,
                Margin = new Thickness(0, 0, 6, 0),
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Background = new SolidColorBrush(color),
            });
            panel.Children.Add(new TextBlock { Text = name, VerticalAlignment = VerticalAlignment.Center });
            return new ComboBoxItem { Content = panel, Tag = color };
        }

        // Selects the entry of SelectedColor in the list; a colour with no name gets an entry
        // named by its value (#AARRGGBB) at the top.
        private void ShowSelectedColor()
        {
            if (m_list == null)
                return;
            m_showing = true;
            try
            {
                Color? color = SelectedColor;
                if (color == null)
                {
                    m_list.SelectedItem = null;
                    return;
                }
                ComboBoxItem entry = m_list.Items.OfType<ComboBoxItem>().FirstOrDefault(i => (Color)i.Tag == color.Value);
                if (entry == null)
                {
                    if (m_custom_item != null)
                        m_list.Items.Remove(m_custom_item);
                    m_custom_item = entry = CreateItem(color.Value.ToString(), color.Value);
                    m_list.Items.Insert(0, entry);
                }
                m_list.SelectedItem = entry;
            }
            finally
            {
                m_showing = false;
            }
        }

        private void List_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The list's own event stays inside the picker; SelectedColorChanged is what goes out.
            e.Handled = true;
            if (!m_showing && m_list.SelectedItem is ComboBoxItem item)
                SelectedColor = (Color)item.Tag;
        }
    }
}
