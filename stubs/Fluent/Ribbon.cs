// Stand-in for Fluent.Ribbon's Ribbon, RibbonTabItem, RibbonGroupBox and RibbonContextualTabGroup:
// the ribbon is a tab control, each tab shows its group boxes in a row, each group box its
// controls in a row above its header.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Fluent
{
    public class Ribbon : TabControl
    {
        // Contextual tab groups are kept; the plain ribbon shows no contextual headers.
        public ObservableCollection<RibbonContextualTabGroup> ContextualGroups { get; } = new ObservableCollection<RibbonContextualTabGroup>();
    }

    [ContentProperty(nameof(Groups))]
    public class RibbonTabItem : TabItem
    {
        private readonly StackPanel m_panel = new StackPanel { Orientation = Orientation.Horizontal };

        public RibbonTabItem()
        {
            Groups.CollectionChanged += (sender, e) =>
            {
                m_panel.Children.Clear();
                foreach (RibbonGroupBox group in Groups)
                    m_panel.Children.Add(group);
            };
            Content = m_panel;
        }

        public ObservableCollection<RibbonGroupBox> Groups { get; } = new ObservableCollection<RibbonGroupBox>();
    }

    public class RibbonGroupBox : HeaderedItemsControl
    {
        static RibbonGroupBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RibbonGroupBox), new FrameworkPropertyMetadata(typeof(RibbonGroupBox)));
        }
    }

    public class RibbonContextualTabGroup : Control
    {
        public static readonly DependencyProperty HeaderProperty = Button.HeaderProperty.AddOwner(typeof(RibbonContextualTabGroup));

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
    }
}
