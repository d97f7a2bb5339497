/*
 * Drives a step-by-step playback of simulation states from play, pause and stop buttons, a
 * position slider and a speed control. A 33 ms timer asks the proxy for the current state on a
 * pool thread and hands it synchronously to the UI context. There the slider follows the reported
 * index, and limit, collision or manual-stop states end the run. m_simulate_state moves from Stop
 * to Simulating on play, toggles between Simulating and Pause on the same button, and returns to
 * Stop from the stop button, an abnormal state or reaching the slider's end. Moving the slider
 * while it is enabled sends Go or Back steps equal to the change in position.
 */
using MMSDK;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Sockets;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ZenlaRia
{
	/// <summary>
	/// Interaction logic for SimulatorPanel.xaml
	/// </summary>
	public partial class SimulatorPanel : UserControl, IBaseForm
	{
		private enum SimulateState
		{
			Stop,
			Simulating,
			Pause
		}

		private System.Timers.Timer timer;
		private SimulateState m_simulate_state = SimulateState.Stop;
		/// <summary>
		/// Raised around programmatic slider changes so JointsChanged does not echo them back to
		/// the proxy as Go or Back commands.
		/// </summary>
		private bool sliderEventDisable = false;
		/// <summary>
		/// Last slider position as an integer; JointsChanged updates it on every change, including
		/// suppressed ones, so the next user step is measured from the true position.
		/// </summary>
		private int m_slider_oldValue = 0;
		private SynchronizationContext mainThreadSynMes;
		public SimulatorPanel()
		{
			InitializeComponent();
			// 33 ms gives about 30 polls a second; Elapsed fires on a pool thread, which is why
			// OnSimuState is marshalled through mainThreadSynMes.
			timer = new System.Timers.Timer(33);
			timer.Elapsed += new ElapsedEventHandler(SimuThreadExcute);
			mainThreadSynMes = SynchronizationContext.Current;
			simulator_rate.Value = 1;
			// The speed reaches the proxy in Start and again on each later change through
			// SpeedChanged.
			simulator_rate.ValueChanged = SpeedChanged;
		}
		#region IBaseForm
		/// <summary>
		/// Without MaxState data the panel is left as it was. The reset runs with events
		/// suppressed; otherwise moving from 50 back to 0 would send a Back step of 50.
		/// </summary>
		void IBaseForm.InitializeParam(JObject data)
		{
			var chk_data = Proxyer.Instance.GetStateData("MaxState");
			if(chk_data == null)
			{
				return;
			}
			sliderEventDisable = true;
			slider_state.Value = 0;
			slider_state.Maximum = (int)chk_data["Max"];
			stop_btn.IsEnabled = false;
			m_simulate_state = SimulateState.Stop;
			PlayButtonChanged(true);
			sliderEventDisable = false;
			CAMFormView.Instance.SetNeedUpdateCamUi(true);
		}

		/// <summary>
		/// Only Commit sends anything; CheckState and unknown names do nothing, and the result is
		/// true in every case.
		/// </summary>
		bool IBaseForm.UpdateParam(string aname)
		{
			if(aname == "CheckState")
			{
			}
			else if(aname == "Commit")
			{
				Proxyer.Instance.SetCmdParam("Commit", "");
			}
			return true;
		}

		void IBaseForm.MouseRelease(ButtonData data)
		{

		}

		void IBaseForm.InitialAllState()
		{
		}

		//初始化命令
		void Start()
		{
			// Speed is sent before Start so the run begins at the control's current rate.
			SetSimulateSpeed();
			Proxyer.Instance.SetStateParam("Start", "");
			timer.Start();
			m_simulate_state = SimulateState.Simulating;
		}

		/// <summary>
		/// The timer keeps running while paused, so state polling and slider updates continue.
		/// </summary>
		void Pause()
		{
			Proxyer.Instance.SetStateParam("Pause", "");
			m_simulate_state = SimulateState.Pause;
		}

		void Continue()
		{
			Proxyer.Instance.SetStateParam("Continue", "");
			m_simulate_state = SimulateState.Simulating;
		}

		private void SetSimulateSpeed()
		{
			var param = new JObject();
			param["speed"] = simulator_rate.Value;
			Proxyer.Instance.SetStateParam("Speed", param.ToString());
		}

		/// <summary>
		/// The state change is done by StopThreadEvent and the button reset by the second callback
		/// passed to the main window helper.
		/// </summary>
		public void Stop()
		{
			MainWindow.GetInstance().ThreadActionNoProgressAndUiLimited(() => StopThreadEvent(),
																		() => PlayButtonChanged(true),
																		false);
		}

		private void StopThreadEvent()
		{
			Proxyer.Instance.SetStateParam("Stop", "");
			timer.Stop();
			m_simulate_state = SimulateState.Stop;
		}

		/// <summary>
		/// A null state skips this tick; Send blocks the timer thread until OnSimuState has
		/// finished on the UI thread.
		/// </summary>
		private void SimuThreadExcute(Object source, ElapsedEventArgs e)
		{
			var data = Proxyer.Instance.GetStateData("State");
			if (data == null)
			{
				return;
			}
			mainThreadSynMes.Send(new SendOrPostCallback(OnSimuState), data);
		}

		private void OnSimuState(object obj)
		{
			var data = obj as JObject;
			if(data == null)
			{
				return;
			}
			// MANUALSTOP stops without moving the slider; any other state first applies Index if
			// present, then stops with a message box for PHI_LIMIT or COLLISION.
			int state = (int)data["State"];
			if(state == (int)MMConst.StateAbnormalType.MANUALSTOP)
			{
				Stop();
			}
			else
			{
				if(data.ContainsKey("Index"))
				{
					SetSliderValue((int)data["Index"]);
				}
				if (state == (int)MMConst.StateAbnormalType.PHI_LIMIT)
				{
					Stop();
					LogListViewer.Instance.AddLogToBackServerAndInfoMessageBox("存在超限位", "");
				}
				else if(state == (int)MMConst.StateAbnormalType.COLLISION)
				{
					Stop();
					LogListViewer.Instance.AddLogToBackServerAndInfoMessageBox("当前点碰撞", "");
				}
			}
		}

		/// <summary>
		/// Clamps to the slider range: with Maximum 100, an index of 120 shows 100 and -3 shows 0.
		/// JointsChanged still runs its end check, which is how playback reaching the end stops.
		/// </summary>
		private void SetSliderValue(int value)
		{
			sliderEventDisable = true;
			if (value >= slider_state.Maximum)
			{
				slider_state.Value = slider_state.Maximum;
			}
			else if (value <= 0)
			{
				slider_state.Value = 0;
			}
			else
			{
				slider_state.Value = value;
			}
			sliderEventDisable = false;
		}
		#endregion

		#region UI EVENT
		private void StartClick(object sender, RoutedEventArgs e)
		{
			switch (m_simulate_state)
			{
				case SimulateState.Stop: 
					PlayButtonChanged(false);
					Start(); 
					break;
				case SimulateState.Simulating: 
					Pause();
					PlayButtonChanged(true);
					break;
				// Continue is sent even at the end; if the slider is already within 1 of Maximum,
				// the play button stays shown because the run is about to stop.
				case SimulateState.Pause: 
					Continue();
					if(SliderClosingToEnd())
					{
						PlayButtonChanged(true);
					}
					else
					{
						PlayButtonChanged(false);
					}
					break;
			}
		}

		/// <summary>
		/// true shows play (stopped or paused) and false shows pause (running); the slider and stop
		/// button are enabled in opposite states, so the slider is usable only when not running.
		/// </summary>
		private void PlayButtonChanged(object para)
		{
			bool bisplay = (bool)para;
			if(bisplay)
			{
				play_btn.Visibility = Visibility.Visible;
				pause_btn.Visibility = Visibility.Collapsed;
				stop_btn.IsEnabled = false;
				slider_state.IsEnabled = true;
			}
			else
			{ 
				play_btn.Visibility = Visibility.Collapsed;
				pause_btn.Visibility = Visibility.Visible;
				stop_btn.IsEnabled = true;
				slider_state.IsEnabled = false;
			}
		}

		private void StopClick(object sender, RoutedEventArgs e)
		{
			Stop();
		}

		/// <summary>
		/// With Maximum 100, a value of 99.5 counts as the end, but 99 does not, because the
		/// difference of 1 is not below 1.
		/// </summary>
		private bool SliderClosingToEnd()
		{
			if (Math.Abs(slider_state.Value - slider_state.Maximum) < 1)
			{
				return true;
			}
			return false;
		}

		private void JointsChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (!sliderEventDisable)
			{
				// For example, moving from 10 to 7 gives -3, which sends Back with step 3.
				int direction = (int)(slider_state.Value)- m_slider_oldValue;
				var param = new JObject();
				param["step"] = Math.Abs(direction);
				if (direction > 0)
				{
					Proxyer.Instance.SetStateParam("Go", param.ToString());
				}
				else
				{
					Proxyer.Instance.SetStateParam("Back", param.ToString());
				}
			}
			// This check also runs for suppressed, timer-driven changes, so a running playback
			// stops once the slider reaches its end.
			if (m_simulate_state == SimulateState.Simulating && SliderClosingToEnd())
			{
				Stop();
			}
			m_slider_oldValue = (int)slider_state.Value;
		}

		private void SpeedChanged()
		{
			SetSimulateSpeed();
		}
		#endregion
	}
}
