/*
 * Edits a six-value pose made of X, Y, Z and the rotations RX, RY, RZ, and reports user actions
 * through three callbacks that the host assigns. OnChangeLocation fires from the location button
 * handler and on Enter, Up or Down in a value box, after which the host can read the values with
 * GetLocationJson. OnMoveModeChanged passes the base selector index, and OnClickApply receives one
 * delta move request. The delta panel is detached from its group box at construction, and
 * GetDeltaUi hands it out so the host can place it elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


using ZenlaRia;


namespace ZenlaRia
{
    /// <summary>
    /// SixTrsfForm.xaml 的交互逻辑
    /// </summary>
    public partial class SixTrsfForm : UserControl
    {
        public Action OnChangeLocation = null;
        public Action<int> OnMoveModeChanged = null;
        public Action<Newtonsoft.Json.Linq.JObject > OnClickApply = null;

        public SixTrsfForm()
        {
            InitializeComponent();
            // These calls run before any callback can be assigned, so selecting index 0 here
            // raises no OnMoveModeChanged; later calls fire it only when the index actually
            // changes.
            SetMoveModel(true);
            SetDeltaMoveMode(false);
            GBox_six_box.Children.Remove(row_hide_panel);
        }

        /// <summary>
        /// Values come in the fixed order X, Y, Z, RX, RY, RZ, the same order SetLocationByJson
        /// reads back.
        /// </summary>
        public Newtonsoft.Json.Linq.JArray  GetLocationJson()
        {
            var jarr = new Newtonsoft.Json.Linq.JArray();
            jarr.Add(TextBox_X.Value);
            jarr.Add(TextBox_Y.Value);
            jarr.Add(TextBox_Z.Value);
            jarr.Add(TextBox_RX.Value);
            jarr.Add(TextBox_RY.Value);
            jarr.Add(TextBox_RZ.Value);

            return jarr;
        }

        public void SetMoveModel(bool flag)
        {
            Combox_type.SelectedIndex = 0;
            Combox_type.IsEnabled=flag;
        }

        public StackPanel GetDeltaUi()
        {
            return row_hide_panel;
        }
        public void SetDeltaMoveMode(bool flag)
        {
            // The six value boxes are editable exactly while the delta panel is visible, and each
            // call resets the delta to 0 and the axis to X.
            row_hide_panel.Visibility = flag?  Visibility.Visible: Visibility.Collapsed;
            EditBoxEnble(flag);
            delta_.Value = 0;
            Rx.IsChecked = true;
        }

        public void EditBoxEnble(bool flag)
        {
            TextBox_X.IsEnabled = flag;
            TextBox_Y.IsEnabled = flag;
            TextBox_Z.IsEnabled = flag;
            TextBox_RX.IsEnabled = flag;
            TextBox_RY.IsEnabled = flag;
            TextBox_RZ.IsEnabled = flag;
        }

        public void SetLocationByJson(Newtonsoft.Json.Linq.JArray obj)
        {
            // A null array leaves the boxes unchanged; an array with fewer than six items throws
            // when the missing index is read, after the earlier boxes have been set.
            if( obj != null)
            {
                TextBox_X.Value = (double)obj[0];
                TextBox_Y.Value = (double)obj[1];
                TextBox_Z.Value = (double)obj[2];
                TextBox_RX.Value = (double)obj[3];
                TextBox_RY.Value = (double)obj[4];
                TextBox_RZ.Value = (double)obj[5];
            }
        }

        public void SetZeroLocation()
        {
            TextBox_X.Value = 0;
            TextBox_Y.Value = 0;
            TextBox_Z.Value = 0;
            TextBox_RX.Value = 0;
            TextBox_RY.Value = 0;
            TextBox_RZ.Value = 0;
        }
        public void SetName(string name)
        {
            header_name.Text = name;
        }

        private void ChangeLocation(object sender, RoutedEventArgs e)
        { 
            if(OnChangeLocation != null)
            {
                OnChangeLocation();
            }

               
        }

        private void TextBoxKeyPress(object sender, KeyEventArgs e)
        {
			NumTextBox textbox = (NumTextBox)sender;
            if( textbox == null)
            {
                return;
            }

            if(e.Key == Key.Enter || e.Key == Key.Up || e.Key == Key.Down)
            {
                if (OnChangeLocation != null)
                {
                    OnChangeLocation();
                }
            }
                
        }

        
        private void Combox_type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(OnMoveModeChanged != null)
            {
                OnMoveModeChanged(Combox_type.SelectedIndex);
            }
        }
        
        private int GetRadioState()
        {
            // Returns 0, 1 or 2 for X, Y or Z; with no button checked it falls back to 0.
            int anIndex = 0;   //默认绕X轴
			if (Rx.IsChecked==true)
			{
				anIndex = 0;
			}
			else if (Ry.IsChecked==true)
			{
				anIndex = 1;
			}
			else if (Rz.IsChecked == true)
			{
				anIndex = 2;
			}

			return anIndex;

		}

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if(OnClickApply != null)
            {
                var jobj = new  Newtonsoft.Json.Linq.JObject();
                jobj["Base"] = Combox_type.SelectedIndex;
                jobj["MoveMode"] = Combox_delta_move.SelectedIndex;
                jobj["Axis"] = GetRadioState();
                jobj["DeltaValue"] =  delta_.Value;
                // The delta is cleared before the callback, so each click sends one increment: 5
                // entered with Ry checked sends Axis 1 and DeltaValue 5, then the box shows 0.
                // Without a callback nothing is sent and the value stays.
                delta_.Value = 0; 

                OnClickApply(jobj);
            }

        }



    }
}
