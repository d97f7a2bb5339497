/*
 * Extends CheckBox with two brush properties, CheckedColor and UnCheckedColor, registered as
 * dependency properties so that styles, templates and bindings can set them; the CLR properties
 * only wrap GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;


namespace ZenlaRia
{
    public class UICkeckBox :CheckBox
    {
        public UICkeckBox() 
        {
            
        }

        public Brush CheckedColor 
        {
            get 
            { 
                return (Brush)GetValue(CheckedColorProperty); 
            }
            set 
            {
                SetValue(CheckedColorProperty, value); 
            }
        }

        public Brush UnCheckedColor
        {
            get
            {
                return (Brush)GetValue(UnCheckedColorProperty);
            }
            set
            {
                SetValue(UnCheckedColorProperty, value);
            }
        }

        /// <summary>
        /// The default brush in the metadata is created once and shared by every UICkeckBox that
        /// does not set its own value.
        /// </summary>
        public static readonly DependencyProperty CheckedColorProperty =
            DependencyProperty.Register("CheckedColor", typeof(Brush), typeof(UICkeckBox), new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#5fb878"))));


        public static readonly DependencyProperty UnCheckedColorProperty =
            DependencyProperty.Register("UnCheckedColor", typeof(Brush), typeof(UICkeckBox), new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#808080"))));


    }
}
