// Stand-in for Fluent.Ribbon's ribbon controls (Button, DropDownButton, ToggleButton, MenuItem,
// ComboBox, RibbonControlSize): WPF's controls with a header, a small and a large icon and a size.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace Fluent
{
    // Large: large icon above the header.
    public enum RibbonControlSize
    {
        /// <summary>
        /// Large is the only size in this stub; Fluent.Ribbon's RibbonControlSize also has Small
        /// and Middle.
        /// </summary>
        Large,
    }

    public class Button : System.Windows.Controls.Button
    {
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register(nameof(Header), typeof(object), typeof(Button));

        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register(nameof(Icon), typeof(object), typeof(Button));

        public static readonly DependencyProperty LargeIconProperty =
            DependencyProperty.Register(nameof(LargeIcon), typeof(object), typeof(Button));

        public static readonly DependencyProperty SizeProperty =
            DependencyProperty.Register(nameof(Size), typeof(RibbonControlSize), typeof(Button),
                new FrameworkPropertyMetadata(RibbonControlSize.Large));

        static Button()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Button), new FrameworkPropertyMetadata(typeof(Button)));
        }

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        // An ImageSource (shown as an image) or any element.
        public object Icon
        {
            get { return GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        // Shown instead of Icon when Size is Large; Icon is shown while it is not set.
        public object LargeIcon
        {
            get { return GetValue(LargeIconProperty); }
            set { SetValue(LargeIconProperty, value); }
        }

        public RibbonControlSize Size
        {
            get { return (RibbonControlSize)GetValue(SizeProperty); }
            set { SetValue(SizeProperty, value); }
        }
    }

    // A ribbon button whose click drops its menu items down below it.
    [ContentProperty(nameof(Items))]
    public class DropDownButton : Button
    {
        private readonly ContextMenu m_menu = new ContextMenu();

        public ItemCollection Items => m_menu.Items;

        protected override void OnClick()
        {
            base.OnClick();
            m_menu.PlacementTarget = this;
            m_menu.Placement = PlacementMode.Bottom;
            m_menu.IsOpen = true;
        }
    }

    public class ToggleButton : System.Windows.Controls.Primitives.ToggleButton
    {
        public static readonly DependencyProperty HeaderProperty = Button.HeaderProperty.AddOwner(typeof(ToggleButton));
        public static readonly DependencyProperty IconProperty = Button.IconProperty.AddOwner(typeof(ToggleButton));
        public static readonly DependencyProperty LargeIconProperty = Button.LargeIconProperty.AddOwner(typeof(ToggleButton));

        static ToggleButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToggleButton), new FrameworkPropertyMetadata(typeof(ToggleButton)));
        }

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public object Icon
        {
            get { return GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        // Shown as the button's image; Icon is shown while it is not set.
        public object LargeIcon
        {
            get { return GetValue(LargeIconProperty); }
            set { SetValue(LargeIconProperty, value); }
        }
    }

    /// <summary>
    /// This stub adds nothing to WPF's MenuItem, unlike Fluent.Ribbon's MenuItem, which adds ribbon
    /// members of its own such as a size.
    /// </summary>
    public class MenuItem : System.Windows.Controls.MenuItem
    {
    }

    public class ComboBox : System.Windows.Controls.ComboBox
    {
        public static readonly DependencyProperty HeaderProperty = Button.HeaderProperty.AddOwner(typeof(ComboBox));

        public static readonly DependencyProperty SizeProperty =
            Button.SizeProperty.AddOwner(typeof(ComboBox), new FrameworkPropertyMetadata(RibbonControlSize.Large));

        static ComboBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ComboBox), new FrameworkPropertyMetadata(typeof(ComboBox)));
        }

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        // Large: header above the box.
        public RibbonControlSize Size
        {
            get { return (RibbonControlSize)GetValue(SizeProperty); }
            set { SetValue(SizeProperty, value); }
        }
    }
}
