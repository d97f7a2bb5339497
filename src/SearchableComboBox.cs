/*
 * A combo box that narrows its drop-down to items whose text contains what the user types, and a
 * view model that keeps joint forms keyed by string and refreshes joint values and tool position
 * and velocity rows from a command result. In the combo box, edits in the template's text box set
 * SearchText, whose change callback rebuilds ItemsSource from the list captured at Loaded. A flag
 * suppresses the echo while the text box is rewritten. In the view model, UpdateCamData queries by
 * the current form's hash id and writes the result into that form's joint list and the six
 * Tcp_Data rows.
 */
using ZenlaRia.ViewModels;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using ICSharpCode.AvalonEdit;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System.Web;
using Newtonsoft.Json;
using System.Windows.Controls;
using Prism.Mvvm;

namespace ZenlaRia
{
    public class SearchableComboBox : ComboBox
    {
        private TextBox _searchTextBox;
        /// <summary>
        /// Full list that filtering draws from; set in Loaded and never replaced by a filter
        /// result.
        /// </summary>
        private IEnumerable _originalItems;
        /// <summary>
        /// Assigned together with _originalItems, so both stay null until Loaded; FilterItems only
        /// checks it for null.
        /// </summary>
        private IEnumerable _searchItems;

        public static readonly DependencyProperty SearchTextProperty =
            DependencyProperty.Register("SearchText", typeof(string), typeof(SearchableComboBox),
                new PropertyMetadata(string.Empty, OnSearchTextChanged));

        public string SearchText
        {
            get => (string)GetValue(SearchTextProperty);
            set => SetValue(SearchTextProperty, value);
        }

        /// <summary>
        /// Cleared while FilterItems writes SearchText back into the text box, so the resulting
        /// TextChanged does not set SearchText again and re-enter filtering.
        /// </summary>
        bool update = true;

        public SearchableComboBox()
        {
            VerticalAlignment = VerticalAlignment.Top;
            HorizontalAlignment = HorizontalAlignment.Left;
            // Editing must be on for the template to supply PART_EditableTextBox, and built-in
            // text search is off so typing does not auto-select a matching item and overwrite the
            // typed text.
            IsEditable = true;
            IsTextSearchEnabled = false;
            Loaded += SearchableComboBox_Loaded;
        }

        /// <summary>
        /// The editable text box exists only after the template is applied, so it is looked up
        /// here. ItemsSource is also captured here as the full list to filter, unless a search
        /// holds a filtered list in its place. A list assigned after Loaded is not picked up as
        /// that full list until the next Loaded.
        /// </summary>
        private void SearchableComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            _searchTextBox = GetTemplateChild("PART_EditableTextBox") as TextBox;
            if (_searchTextBox != null)
            {
                _searchTextBox.TextChanged += SearchTextBox_TextChanged;
            }
            if (_originalItems == null || string.IsNullOrEmpty(SearchText))
            {
                _originalItems = ItemsSource;
                _searchItems = ItemsSource;
            }
        }
        private void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!update)
                return;

            // The change callback runs only when the value actually differs, so an edit that
            // leaves the same text does not refilter.
            SearchText = _searchTextBox.Text;
        }
        private static void OnSearchTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is SearchableComboBox comboBox)
            {
                comboBox.FilterItems();
            }
        }
        private void FilterItems()
        {
            // Closed first so the drop-down reopens below only when there are matches; an empty
            // search leaves it closed.
            IsDropDownOpen = false;
            // Before Loaded there is no list to filter, so a SearchText set early from a binding
            // does nothing.
            if (_originalItems == null || _searchItems == null)
                return;

            if (string.IsNullOrEmpty(SearchText))
            {
                ItemsSource = _originalItems; 
            }
            else
            {
                // Matching is a case-insensitive substring test on each item's ToString: with
                // items Alpha, Beta, Gamma, a search of "a" keeps all three and "ph" keeps only
                // Alpha.
                var filteredItems = _originalItems.Cast<object>()
                    .Where(item => item.ToString().IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0)
                    .ToList();

                update = false;

                ItemsSource = filteredItems;

                // Written back after ItemsSource changes so the text box keeps what the user
                // typed.
                _searchTextBox.Text = SearchText;

                update = true;

              
                if (filteredItems.Count > 0)
                {
                    IsDropDownOpen = true;

                    // Collapsing any selection and putting the caret at the end lets the next
                    // keystroke append rather than replace selected text.
                    _searchTextBox.Select(0, 0); 
                    _searchTextBox.CaretIndex = _searchTextBox.Text.Length;
                }
            }
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            
        }
    }
}



namespace ZenlaRia.ViewModels
{
    public class CAMFormViewModel : BindableBase
    {
        public int RbState 
        { 
            get => _rbState; 
            set => SetProperty(ref _rbState, value);
        }
        /// <summary>
        /// One form's joint lists plus its name, id and the hash id sent as SystemID. As a struct,
        /// copies hold their own fields but share the same List instances.
        /// </summary>
        public struct FormArmJoint
        {
            public List<JointValueUI> m_list;
            public List<JointValueUI> m_base_list;
            public List<JointValueUI> m_tool_list;
            public string Name;
            public string ID;
            public UInt64 m_hash_id;
            public FormArmJoint()
            {
                m_list = new();
                m_base_list = new();
                m_tool_list = new();
                Name = "";
                ID = "";
                m_hash_id = 0;
            }
        }
        /// <summary>
        /// UpdateCamData does nothing while this is false, and it starts false.
        /// </summary>
        public bool m_need_update = false;
        private int _rbState = 1;
        public Dictionary<string, FormArmJoint> m_form_map = new();
        /// <summary>
        /// Current form; UpdateCamData reads its hash id and joint list. Clear resets it to an
        /// empty form with hash id 0.
        /// </summary>
        public FormArmJoint m_cur_form = new();


        public ObservableCollection<DataGridModel_TcpInfo> Tcp_Data
        {
            get => _tcp_data;
            set => SetProperty(ref _tcp_data , value);
        }
        /// <summary>
        /// Six rows in fixed order, three positions then three rotations in degrees; UpdateCamData
        /// writes by index, so indices 0 to 2 use position precision and 3 onward rotation
        /// precision.
        /// </summary>
        ObservableCollection<DataGridModel_TcpInfo> _tcp_data = new()
        {
            new(){Name="X",Pos="0",Vel="0"},
            new(){Name="Y",Pos="0",Vel="0"},
            new(){Name="Z",Pos="0",Vel="0"},
            new(){Name="RX(°)",Pos="0",Vel="0"},
            new(){Name="RY(°)",Pos="0",Vel="0"},
            new(){Name="RZ(°)",Pos="0",Vel="0"},
        };

        public void Clear()
        {
            m_form_map.Clear();
            m_cur_form = new();
        }

        public CAMFormViewModel()
        {
        }

        public void UpdateCamData()
        {
            if (!m_need_update) return;

            // The request is a JSON object with one field, for example {"SystemID": 42} for hash
            // id 42.
            JObject js = new JObject();
            js["SystemID"] = m_cur_form.m_hash_id;
            var tar = Proxyer.Instance.GetCmdParam("CamData", js.ToString());
            if (tar != null)
            {
                try
                {
                    if (tar["Values"] != null)
                    {
                        // A result with fewer values than joints is dropped entirely, including
                        // its Tcps part, because the return leaves the method; values beyond the
                        // joint count are ignored.
                        if (tar["Values"].Count() < m_cur_form.m_list.Count)
                        {
                            return;
                        }
                        for (int i = 0; i < m_cur_form.m_list.Count; ++i)
                        {
                            m_cur_form.m_list[i].SetValues((double)tar["Values"][i]);
                        }
                    }
                    if (tar["Tcps"] != null)
                    {
                        foreach (var tcp in tar["Tcps"])
                        {
                            // Only the entry whose SystemID equals the current form's hash id is
                            // applied, and the break stops after the first match.
                            if ((UInt64)tcp["SystemID"] == m_cur_form.m_hash_id)
                            {
                                var jar = (JArray)tcp["Tcp"];
                                for (int i = 0; i < jar.Count(); ++i)
                                {
                                    // If position precision is 3, a value of 12.34567 at index 0
                                    // becomes "12.346"; index 4 would use rotation precision
                                    // instead.
                                    var d = Utility.s_pos_precision;
                                    if (i >= 3) d = Utility.s_rot_precision;
                                    Tcp_Data[i].Pos = Convert.ToString(Math.Round((double)jar[i],d));
                                }

                                jar = (JArray)tcp["Vel"];
                                for (int i = 0; i < jar.Count(); ++i)
                                {
                                    var d = Utility.s_pos_precision;
                                    if (i >= 3) d = Utility.s_rot_precision;
                                    Tcp_Data[i].Vel = Convert.ToString(Math.Round((double)jar[i],d));
                                }
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogListViewer.LogTryExceptionMessage(ex);
                    // Any cast or index failure while reading the result is logged and clears the
                    // flag, so later calls return at once until it is set again.
                    m_need_update = false;
                    return;
                }
            }

        }


    }
}
