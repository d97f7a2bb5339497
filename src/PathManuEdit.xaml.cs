/*
 * A WPF editing panel for the target points of a tool path that keeps a list of points in step
 * with a command run through Proxyer. UpdateTargetList fills the list in three groups from the
 * command's "GetStateInfo" counts, and m_state_info stores the group boundaries that Commit sends
 * back. Selections made in the viewer or the list, adds, deletes and location edits are each sent
 * as a named command parameter; local edits then go through UpdateTargetListOrder, which renumbers
 * the list and recomputes the boundaries. The simulate button sets simulator_state, and while it
 * is set TimmerUpdate polls the command and most handlers return early. selected_targets marks
 * edit mode, in which viewer clicks and new selections no longer change which points are selected.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading.Tasks;


namespace ZenlaRia
{
	public partial class PathManuEdit : BaseParaSettingForm, IBaseForm
	{
		/// <summary>
		/// One row of the point list; TargetType is 0, 1 or 2 for the three groups that
		/// UpdateTargetList builds, and TargetIndex is the row's position as a string.
		/// </summary>
		public class TargetItem
		{
			private string m_name;

			public event PropertyChangedEventHandler PropertyChanged;

			protected virtual void OnPropertyChanged(string propertyName) {
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
			}

			private int m_target_type = 0;
			public int TargetType
			{
				get { return m_target_type; }
				set
				{
					if (m_target_type != value)
					{
						m_target_type = value;
						OnPropertyChanged(nameof(TargetType));
					}
				}
			}

			public string Name
			{
				get { return m_name; }
				set
				{
					if (m_name != value)
					{
						m_name = value;
						OnPropertyChanged(nameof(Name));
					}
				}
			}

			private string m_target_index = "";
			public string TargetIndex
			{
				get { return m_target_index; }
				set
				{
					if (m_target_index != value)
					{
						m_target_index = value;
						OnPropertyChanged(nameof(TargetIndex));
					}
				}
			}
		}

		/// <summary>
		/// m_update stays false while the XAML loads, so handlers that check it, such as
		/// EditModeChanged and UpdateFormBackground, do nothing until setup ends.
		/// </summary>
		public PathManuEdit()
		{
			m_update = false;
			this.InitializeComponent();
			this.CreateRightMenu();
			six_form.EditBoxEnble(true);
			six_form.OnChangeLocation += ChangeLocation;
			list_programs.ItemsSource = new ObservableCollection<TargetItem>();
			IntialImaSource();
			m_update = true;
		}

		/// <summary>
		/// Called on a timer by the base form; it does work only while a simulation runs.
		/// </summary>
		public override void TimmerUpdate() {
			this.UpdateSimuData();
		}

		/// <summary>
		/// Holds group boundaries as positions in the list: state_index is the first cutting point
		/// and end_index is the first lead-out point, so with 2, 3 and 1 points they are 2 and 5.
		/// </summary>
		private struct StatesInfo
		{
			public int start_index;
			public int state_index;
			public int end_index;

			public StatesInfo()
			{
				start_index = 0;
				state_index = 0;
				end_index = 0;
			}
		}

		private StatesInfo m_state_info = new StatesInfo();
		private bool selected_targets = false;
		private ContextMenu contextMenu = new ContextMenu();

		//模拟
		private bool simulator_state = false;
		private ContextMenu view_list_menu = new ContextMenu();

		/// <summary>
		/// Reads the simulation state: "Planner" marks the panel as succeeded, "Completed" resets
		/// the button and restores the UI, and "Index" selects and scrolls to the point being
		/// simulated.
		/// </summary>
		private void UpdateSimuData() {
			if (this.simulator_state) {
				JObject infos = Proxyer.Instance.GetCmdData("GetSimuState");
				if (infos != null) {
					if ((bool)infos["Planner"]) {
						this.UpdateFormBackground(true);
						this.CheckBtnOKEnable();
					}
					if ((bool)infos["Completed"]) {
						this.simulation_btn.Content = "模拟";
						this.simulation_ima.Source = this.image_simu;
						this.simulator_state = false;
						this.UpdateUiState();
					}
					if (infos["Index"] != null) {
						int index = (int)infos["Index"];
						list_programs.SelectedIndex = index;
						list_programs.ScrollIntoView(this.GetListItem()[index]);
					}
				}
			}
		}

		ImageSource image_simu = null;
		ImageSource image_stop = null;

		private ObservableCollection<TargetItem> GetListItem() {
			return list_programs.ItemsSource as ObservableCollection<TargetItem>;
		}

		/// <summary>
		/// The offset is read from six_form and then zeroed, so each event sends only the change
		/// since the last one; "All" is true when the first edit mode is chosen.
		/// </summary>
		private void ChangeLocation() {
			JObject pare = new JObject();
			pare["Six"] = six_form.GetLocationJson();
			pare["All"] = modify_mode_comboBox.SelectedIndex == 0 ? true : false;
			six_form.SetZeroLocation();

			Proxyer.Instance.SetCmdParam("ChangeLocation", pare.ToString());
			Proxyer.GetProxy().UpdateCurrentViewer();
			ParamChanged();
		}

		private void StateClicked(object sender, RoutedEventArgs e)
		{
			this.RestoreTargetsStates();
		}

		/// <summary>
		/// The menu header switches between the two texts, and each click flips the drag state; it
		/// is ignored while points are selected so it cannot override edit mode.
		/// </summary>
		private void SwitchMouseStateClicked(object sender, RoutedEventArgs e) {
			MenuItem item = sender as MenuItem;
			if (item == null) return;
			if (selected_targets) return;
			if ((item.Header as string) == "示教") {
				this.SetMoveCmdState(true);
				item.Header = "选择";
			}
			else {
				this.SetMoveCmdState(false);
				item.Header = "示教";
			}
		}

		/// <summary>
		/// Builds on GetParaMeter, so every state change also resends the selection mode and face
		/// option; polygon selection is disabled while dragging.
		/// </summary>
		void SetMoveCmdState(bool state = false) {
			JObject parame = GetParaMeter();
			if (state) {
				LogListViewer.Instance.AddLogToBackServer(LoggerLevel.trace, "切换为示教拖拽模式", "");
			}
			else {
				LogListViewer.Instance.AddLogToBackServer(LoggerLevel.trace, "切换为选择轨迹点模式", "");
			}

			parame["NeedDrag"] = state;
			this.is_polygon_select.IsEnabled = !state;
			MainWindowDocking.Viewer.SetMoveCmdState(state);
			Proxyer.Instance.SetCmdParam("UpdateBackPara", parame.ToString());
		}

		/// <summary>
		/// Starts the edit command with the given data after resetting the options, clearing any
		/// selection and turning drag off.
		/// </summary>
		public void InitializeParam(JObject data)
		{
			this.m_update = true;
			this.ParamChanged();
			this.m_data = data;
			is_drag_along_face.IsChecked = true;
			is_polygon_select.IsChecked = false;
			this.EnterEditMode(false);
			CAMFormView.Instance.SetNeedUpdateCamUi(true);
			Proxyer.Instance.BeginCmd(CommandType.kManuEditPathTarget, m_data);
		}

		/// <summary>
		/// Rebuilds the list in order: Start points, then State points, then End points, numbered
		/// from 0. For Start=2, State=3, End=1 the indexes run 0 to 5, state_index becomes 2 and
		/// end_index 5.
		/// </summary>
		private void UpdateTargetList() {
			JObject data = Proxyer.Instance.GetCmdData("GetStateInfo");
			if (data == null) return;
			this.GetListItem().Clear();
			int count = 0;
			int nums = (int)data["Start"];
			for (int i = 0; i < nums; i++) {
				TargetItem item = new TargetItem();
				item.Name = "进刀轨迹";
				item.TargetType = 0;
				item.TargetIndex = Convert.ToString(count++);
				this.GetListItem().Add(item);
			}
			m_state_info.start_index = 0;
			m_state_info.state_index = nums;

			nums = (int)data["State"];
			for (int i = 0; i < nums; i++) {
				TargetItem item = new TargetItem();
				item.Name = "加工轨迹";
				item.TargetType = 1;
				item.TargetIndex = Convert.ToString(count++);
				this.GetListItem().Add(item);
			}
			m_state_info.end_index = m_state_info.state_index + nums;

			nums = (int)data["End"];
			for (int i = 0; i < nums; i++) {
				TargetItem item = new TargetItem();
				item.Name = "出刀轨迹";
				item.TargetType = 2;
				item.TargetIndex = Convert.ToString(count++);
				this.GetListItem().Add(item);
			}
		}

		/// <summary>
		/// Returns false while simulating and when Cancel only leaves a point selection, so the
		/// caller does not close the command in those cases.
		/// </summary>
		public bool UpdateParam(string name) {
			if (simulator_state) return false;
			if (name == "CheckState") {
				this.UpdateTargetList();
				return true;
			}
			else if (name == "Commit") {
				JObject param = new JObject();
				// The boundaries let the command split the edited list back into its three groups
				// before committing.
				param["StateIndex"] = this.m_state_info.state_index;
				param["EndIndex"] = this.m_state_info.end_index;
				Proxyer.Instance.SetCmdParam("UpdateTargets", param.ToString());
				Proxyer.Instance.SetCmdParam("Commit");
			}
			else if (name == "Cancel") {
				if (this.selected_targets) {
					this.RestoreTargetsStates();
					return false;
				}
				Proxyer.Instance.SetCmdParam("Cancel");
			}

			if (name == "Cancel" || name == "Commit") {
				this.SetMoveCmdState(false);
				CAMFormView.Instance.SetNeedUpdateCamUi(false);
				MainWindowDocking.Viewer.SetSelectMode(SelectModel.Rectangle);
			}
			// Both Cancel and Commit turn drag off and put the viewer back in rectangle selection.
			this.CheckBtnOKEnable();
			return true;
		}


		/// <summary>
		/// A left release, unless polygon selection is on, or a right release reads the viewer's
		/// selection into the list; a right press instead opens the point context menu.
		/// </summary>
		void IBaseForm.MouseRelease(ButtonData data)
		{
			if (simulator_state) return;
			if ((data.button_ == MouseButton.Left && is_polygon_select.IsChecked != true) ||
				(data.button_ == MouseButton.Right && data.mouse_state == MouseViewState.up))
			{
				// In edit mode the current selection is kept and viewer clicks do not replace it.
				if (this.selected_targets) {
					return;
				}

				JObject infos = Proxyer.Instance.GetCmdData("GetSelectedState");
				if (infos != null) {
					bool selected_state = (bool)infos["SelectedState"];
					if (selected_state) {
						this.list_programs.SelectedItems.Clear();
						foreach (JToken index in infos["Indexs"]) {
							// The "Indexs" values are positions in the list, so they must match
							// the order UpdateTargetList built.
							this.list_programs.SelectedItems.Add(this.GetListItem()[(int)index]);
						}
						this.list_programs.ScrollIntoView(this.list_programs.SelectedItems[0]);
						MainWindowDocking.Viewer.LockAutoState(true);

						this.EnterEditMode(selected_state);
					}
				}
			}
			else if (data.button_ == MouseButton.Right && data.mouse_state == MouseViewState.down) {
				this.contextMenu.IsOpen = true;
			}
		}

		void IBaseForm.InitialAllState()
		{

		}

		/// <summary>
		/// The OK button is enabled only while the panel brush is the same successColor object that
		/// UpdateFormBackground(true) assigns.
		/// </summary>
		protected override void CheckBtnOKEnable() {
			MainWindowDocking.Instance.CheckBtnOKEnable(this.btn_simu_panel.Background == successColor);
		}

		protected override void UpdateFormBackground(bool suc) {
			if (m_update == false) return;
			if (suc) {
				this.btn_simu_panel.Background = successColor;
				this.btn_simu.BorderBrush = successBorder;
			}
			else {
				this.btn_simu_panel.Background = failColor;
				this.btn_simu.BorderBrush = failBorderColor;
			}
		}

		/// <summary>
		/// Leaving edit mode also clears the list selection; the drag state always follows the
		/// mode.
		/// </summary>
		private void EnterEditMode(bool enter) {
			if (!enter) {
				this.list_programs.SelectedItems.Clear();
			}
			selected_targets = enter;
			this.SetMoveCmdState(enter);
		}

		private bool IsSelectMode() {
			return this.modify_mode_comboBox.SelectedIndex != 0;
		}

		/// <summary>
		/// Tells the command to leave its selection state, unlocks the viewer and leaves edit mode.
		/// </summary>
		private void RestoreTargetsStates() {
			Proxyer.Instance.SetCmdParam("QuiteSelectState");
			MainWindowDocking.Viewer.LockAutoState(false);
			this.EnterEditMode(false);
		}

		/// <summary>
		/// Index 0 clears any selection and goes straight into drag editing with polygon selection
		/// off; any other index leaves edit mode so points can be selected.
		/// </summary>
		private void EditModeChanged(object sender, SelectionChangedEventArgs e)
		{
			if (m_update == false) return;
			if (this.modify_mode_comboBox == null) return;
			if (this.modify_mode_comboBox.SelectedIndex == 0) {
				this.RestoreTargetsStates();
				this.is_polygon_select.IsEnabled = false;
				EnterEditMode(true);
			}
			else {
				EnterEditMode(false);
				is_polygon_select.IsEnabled = true;
			}
		}
		private void btnUpdate(object sender, RoutedEventArgs e) {

		}

		/// <summary>
		/// Builds two menus: view_list_menu, with delete, for the list, and contextMenu, with
		/// confirm, modify and add before or after, for the viewer.
		/// </summary>
		private void CreateRightMenu() {
			{
				MenuItem item = new MenuItem();
				item.Header = "删除";
				item.Click += this.DeleteItems;
				this.view_list_menu.Items.Add(item);
			}

			{
				MenuItem item = new MenuItem();
				item.Header = "确认";
				item.Click += this.StateClicked;
				this.contextMenu.Items.Add(item);
			}

			{
				MenuItem item = new MenuItem();
				item.Header = "修改当前点";
				item.Click += this.ChangedSelectTarget;
				this.contextMenu.Items.Add(item);
			}

			{
				MenuItem item = new MenuItem();
				item.Header = "之前添加";
				item.Click += this.AddFrontTarget;
				this.contextMenu.Items.Add(item);
			}
			{
				MenuItem item = new MenuItem();
				item.Header = "之后添加";
				item.Click += this.AddBackTarget;
				this.contextMenu.Items.Add(item);
			}
		}

		/// <summary>
		/// Renumbers every row from 0 and counts the groups, then turns the counts into boundaries.
		/// With 3 lead-in and 5 cutting points, end_index becomes 8, state_index 3 and start_index
		/// 0. The list is replaced by a new collection of the same items.
		/// </summary>
		private void UpdateTargetListOrder() {
			int count = 0;
			m_state_info.start_index = 0;
			m_state_info.state_index = 0;
			m_state_info.end_index = 0;
			ObservableCollection<TargetItem> items = new ObservableCollection<TargetItem>();
			foreach (TargetItem item in GetListItem()) {
				item.TargetIndex = Convert.ToString(count++);
				if (item.TargetType == 0) {
					m_state_info.start_index ++;
				}
				else if (item.TargetType == 1) {
					m_state_info.state_index ++;
				}
				items.Add(item);
			}
			this.GetListItem().Clear();
			list_programs.ItemsSource = items;
			m_state_info.end_index = m_state_info.start_index + m_state_info.state_index;
			m_state_info.state_index = m_state_info.start_index;
			m_state_info.start_index = 0;

			this.ParamChanged();
		}

		/// <summary>
		/// Acts only when exactly one point is selected and sends that point's position.
		/// </summary>
		private void ChangedSelectTarget(object sender, RoutedEventArgs e) {
			IList targets = this.list_programs.SelectedItems;
			if (targets.Count != 1) return;
			TargetItem item = targets[0] as TargetItem;

			int index = Convert.ToInt32(item.TargetIndex);
			JObject pare = new JObject();
			pare["Index"] = index;

			Proxyer.Instance.SetCmdParam("ChangedTarget", pare.ToString());
			Proxyer.GetProxy().UpdateCurrentViewer();
			this.ParamChanged();
		}

		/// <summary>
		/// Sends the position for the new point, then inserts a copy with the selected item's name
		/// and type at the selected item's position. UpdateTargetListOrder then renumbers every
		/// row, so the TargetIndex given here does not last.
		/// </summary>
		private void AddTarget(TargetItem item, int index) {
			IList targets = this.list_programs.SelectedItems;
			if (targets.Count != 1) return;
			JObject pare = new JObject();
			pare["Index"] = index;

			Proxyer.Instance.SetCmdParam("AddTargets", pare.ToString());

			int selected_index = Convert.ToInt32(item.TargetIndex);
			this.GetListItem().Insert(selected_index, new TargetItem() { TargetIndex = Convert.ToString(index), Name = item.Name, TargetType = item.TargetType });

			this.UpdateTargetListOrder();
		}

		/// <summary>
		/// The new point takes the selected point's position, so it goes before it.
		/// </summary>
		private void AddFrontTarget(object sender, RoutedEventArgs e) {
			IList targets = this.list_programs.SelectedItems;
			if (targets.Count != 1) return;
			TargetItem item = targets[0] as TargetItem;

			int index = Convert.ToInt32(item.TargetIndex);
			this.AddTarget(item, index);
		}

		/// <summary>
		/// The position is one past the selected point, so a point at 4 gives 5.
		/// </summary>
		private void AddBackTarget(object sender, RoutedEventArgs e) {
			IList targets = this.list_programs.SelectedItems;
			if (targets.Count != 1) return;
			TargetItem item = targets[0] as TargetItem;

			int index = Convert.ToInt32(item.TargetIndex) + 1;
			this.AddTarget(item, index);
		}

		/// <summary>
		/// Each pass reads the selection at index 0, because i is stepped back after every removal;
		/// the loop ends once removing an item from the list has also dropped it from
		/// SelectedItems.
		/// </summary>
		private void DeleteItems(object sender, RoutedEventArgs e) {
			JArray targets = new JArray();
			IList ss = this.list_programs.SelectedItems;
			if (ss.Count == 0) return;
			for (int i = 0; i < ss.Count; i++) {
				TargetItem item = ss[i] as TargetItem;
				JObject state = new JObject();
				state["Index"] = Convert.ToInt32(item.TargetIndex);
				state["Type"] = item.TargetType;
				targets.Add(state);
				this.GetListItem().Remove(item);
				i--;
			}
			Proxyer.Instance.SetCmdParam("DeleteTargets", targets.ToString());

			// The command is told to leave its selection before the list is renumbered.
			this.RestoreTargetsStates();
			this.UpdateTargetListOrder();
		}

		/// <summary>
		/// A right press with a selection opens the delete menu; in every case the selection is
		/// then sent to the command.
		/// </summary>
		private void RightMenuEvent(object sender, MouseButtonEventArgs e) {
			if (simulator_state) return;
			if (e.ChangedButton == MouseButton.Right && this.list_programs.SelectedItem != null) {
				this.view_list_menu.IsOpen = true;
			}
			this.SelectTargetAndMoveRobot();
		}

		/// <summary>
		/// In edit mode the selection is only shown; otherwise it becomes the command's selection,
		/// and choosing more than one point enters edit mode.
		/// </summary>
		private void SelectTargetAndMoveRobot() {
			JArray targets = new JArray();
			IList ss = this.list_programs.SelectedItems;
			if (ss.Count == 0) return;
			for (int i = 0; i < ss.Count; i++) {
				TargetItem item = ss[i] as TargetItem;
				JObject state = new JObject();
				state["Index"] = Convert.ToInt32(item.TargetIndex);
				state["Type"] = item.TargetType;
				targets.Add(state);
			}
			//选择示教的话 仅仅对状态进行观察
			//否则应该是不能退出选择状态的
			if (this.selected_targets) {
				Proxyer.Instance.SetCmdParam("OnlySelectTargets", targets.ToString());
			}
			else {
				Proxyer.Instance.SetCmdParam("SelectTargets", targets.ToString());
				if (ss.Count > 1) {
					EnterEditMode(true);
				}
			}
		}

		/// <summary>
		/// Nearest-neighbour scaling keeps the small play and stop icons sharp.
		/// </summary>
		private void IntialImaSource() {
			image_simu = new BitmapImage(new Uri(@"/Resources/播放.png", UriKind.Relative));
			RenderOptions.SetBitmapScalingMode(image_simu, BitmapScalingMode.NearestNeighbor);

			image_stop = new BitmapImage(new Uri(@"/Resources/停止.png", UriKind.Relative));
			RenderOptions.SetBitmapScalingMode(image_stop, BitmapScalingMode.NearestNeighbor);
		}

		/// <summary>
		/// The list selection saved when a simulation starts, put back by UpdateUiState when it
		/// ends.
		/// </summary>
		List<TargetItem> selected_items = new List<TargetItem>();

		/// <summary>
		/// While simulating, editing and drag are disabled. Afterwards, drag follows edit mode
		/// again and the saved selection is restored and then cleared.
		/// </summary>
		private void UpdateUiState() {
			if (simulator_state) {
				this.edit_panel.IsEnabled = false;
				this.update.IsEnabled = false;
				this.SetMoveCmdState(false);
			}
			else {
				this.edit_panel.IsEnabled = true;
				this.update.IsEnabled = true;
				this.SetMoveCmdState(selected_targets);
				this.list_programs.SelectedItems.Clear();
				for (int i = 0; i < selected_items.Count; i++) {
					this.list_programs.SelectedItems.Add(selected_items[i]);
				}
				selected_items.Clear();
			}
		}

		/// <summary>
		/// The button text tells the two states apart. Starting saves the selection and sends
		/// "Start" on a worker thread; the UI thread waits 100 ms before setting simulator_state,
		/// so polling begins only after that.
		/// </summary>
		private void BtnSimulationEvent(object sender, RoutedEventArgs e)
		{
			if (simulation_btn.Content as string == "模拟")
			{
				selected_items.Clear();
				for (int i = 0; i < list_programs.SelectedItems.Count; i++) {
					selected_items.Add(list_programs.SelectedItems[i] as TargetItem);
				}
				this.simulation_btn.Content = "停止";
				this.simulation_ima.Source = image_stop;
				Task.Run(() =>
				{
					Proxyer.Instance.SetCmdParam("Start");
				});
				System.Threading.Thread.Sleep(100);
				simulator_state = true;
			}
			else  //机器人停止
			{
				// The state is read once more right after "Stop" in case the command has already
				// reported completion.
				Proxyer.Instance.SetCmdParam("Stop");
				this.UpdateSimuData();
				// A simulation reported completed has already restored the panel and the selection.
				if (!simulator_state) return;
				this.simulation_btn.Content = "模拟";
				this.simulation_ima.Source = image_simu;
				simulator_state = false;
			}
			this.UpdateUiState();
		}

		/// <summary>
		/// Up and Down are handled on key release, after the list has moved its selection, so the
		/// newly selected point is sent.
		/// </summary>
		private void ListKeyUpEvent(object sender, KeyEventArgs e) {
			if (e.Key == Key.Escape) {
				MainWindow.Instance.EscKeyEvent();
			}
			else if (e.Key == Key.Up || e.Key == Key.Down) {
				this.SelectTargetAndMoveRobot();
			}
		}

		/// <summary>
		/// Besides building the options, this sets the viewer's selection mode; the null checks let
		/// it run while the controls are still unset.
		/// </summary>
		private JObject GetParaMeter() {
			JObject data = new JObject();
			if (is_polygon_select != null)
			{
				MainWindowDocking.Viewer.SetSelectMode(is_polygon_select.IsChecked.Value ? SelectModel.Polygon : SelectModel.Rectangle);
				data["SelectMode"] = is_polygon_select.IsChecked.Value ? 1 : 0;
			}
			if (is_drag_along_face != null)
			{
				data["drag_tool_along_face"] = is_drag_along_face.IsChecked.Value ? true : false;
			}
			return data;
		}

		/// <summary>
		/// Ignored until setup ends, so option changes made while loading are not sent.
		/// </summary>
		private void UpdateBackPara()
		{
			if (m_update == false) return;
			JObject data = GetParaMeter();
			Proxyer.Instance.SetCmdParam("UpdateBackPara", data.ToString());
		}

		/// <summary>
		/// Changing the drag option also enters edit mode.
		/// </summary>
		private void ChangeManuParaData_Drag(object sender, RoutedEventArgs e)
		{
			this.UpdateBackPara();
			this.EnterEditMode(true);
		}

		/// <summary>
		/// Changing the selection option leaves edit mode and clears the selection.
		/// </summary>
		private void ChangeManuParaData_Select(object sender, RoutedEventArgs e)
		{
			this.UpdateBackPara();
			this.EnterEditMode(false);
		}
	}
}
