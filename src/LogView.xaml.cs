/*
 * TcpServer opens one outgoing TCP connection to host:port and starts two threads. A receive
 * thread splits the incoming text into suffix-terminated messages and queues them. A handler
 * thread drains that queue into the registered MessageHandlerBase. AboutForm shows version, build
 * time, a QR image and the activation state. It sends JSON commands (Cmd 1 state query, 2 code
 * check, 3 reset) through the main window's TcpServer. Its public methods take JObject data and
 * funnel into UpdateActiveState, which either fills the active fields or falls back to trial mode.
 * The field m_code carries the shown code between its methods.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ZenlaRia;

public class TcpServer
{
	/// <summary>
	/// Taken from whichever thread constructs the server; Listen posts its connection log through
	/// it so that call runs on that context.
	/// </summary>
	private SynchronizationContext m_syn_context;

	/// <summary>
	/// Filled by the receive thread and emptied by the handler thread, so no lock is needed.
	/// </summary>
	private ConcurrentQueue<TCPMessage> m_message_queue;

	private Thread m_listener_thread;

	private Thread m_message_handler_thread;

	private Thread m_client_thread;

	private MessageHandlerBase m_handler;

	private int _port = 0;

	private string _host = "127.0.0.1";

	/// <summary>
	/// Stays true until Listen has connected and started the receive thread; GetState waits for it
	/// to clear.
	/// </summary>
	private bool m_state = true;

	private bool m_is_running = false;

	/// <summary>
	/// The single connection shared by Listen, Send, Stop and the receive thread.
	/// </summary>
	private TcpClient m_current_client = null;

	public TcpServer()
		: this("127.0.0.1", 9904)
	{
	}

	public TcpServer(int port)
		: this("127.0.0.1", port)
	{
	}

	public TcpServer(string host, int port)
	{
		_host = host;
		_port = port;
		m_syn_context = SynchronizationContext.Current;
		m_handler = new MessageHandlerBase();
		m_message_queue = new ConcurrentQueue<TCPMessage>();
		// Threads start here, so a handler registered later only sees messages dequeued after the
		// swap; earlier ones go to the default MessageHandlerBase.
		Start();
	}

	~TcpServer()
	{
		Stop();
	}

	public void RegisterMessageHandler(MessageHandlerBase handler)
	{
		m_handler = handler;
	}

	public bool GetState()
	{
		// Polls every 50 ms until Listen either connects (m_state false) or fails or is stopped
		// (m_is_running false). It returns true only in the first case.
		while (m_is_running && m_state)
		{
			Thread.Sleep(50);
		}
		return m_is_running;
	}

	public void Start()
	{
		// Guards against starting a second listener and handler pair while the loops are running.
		if (!m_is_running)
		{
			m_is_running = true;
			m_listener_thread = new Thread(Listen);
			m_message_handler_thread = new Thread(HandleMessages);
			m_listener_thread.Start();
			m_message_handler_thread.Start();
		}
	}

	public void Stop()
	{
		// Clearing the flag first ends the HandleMessages loop and stops the receive loop before
		// the threads are joined.
		m_is_running = false;
		// Closing the client ends the receive thread's blocked Read.
		m_current_client?.Close();
		if (m_listener_thread != null)
		{
			m_listener_thread.Join();
			m_listener_thread = null;
		}
		if (m_message_handler_thread != null)
		{
			m_message_handler_thread.Join();
			m_message_handler_thread = null;
		}
	}

	private void Listen()
	{
		if (!m_is_running)
		{
			return;
		}
		try
		{
			// One connection attempt; a failure goes to the catch block with no retry here.
			m_current_client = new TcpClient();
			m_current_client.Connect(_host, _port);
			// The connect log needs the viewer, so this waits in 20 ms steps until it exists.
			while (LogListViewer.Instance == null)
			{
				Thread.Sleep(20);
			}
			m_syn_context.Post(delegate
			{
				LogListViewer.Instance.AddLogToBackServer(LoggerLevel.debug, "\u670d\u52a1\u7aef\u8fde\u63a5\u6210\u529f");
			}, null);
			m_client_thread = new Thread(ReceiveMessage);
			m_client_thread.Start(m_current_client);
			// Set last, after the receive thread is running, so GetState returns true only once
			// messages can arrive.
			m_state = false;
		}
		catch (Exception ex)
		{
			// Clearing the flag makes GetState return false and ends the handler thread's loop.
			m_is_running = false;
			m_current_client.Close();
			LogListViewer.Instance?.AddLogToBackServer(LoggerLevel.debug, ex.Message + ex.StackTrace.ToString());
			LogListViewer.Instance?.AddLogToBackServer(LoggerLevel.err, "\u8bf7\u5173\u95ed\u9632\u706b\u5899\u8bbe\u7f6e\uff0c\u786e\u4fdd\u8f6f\u4ef6\u6b63\u5e38\u8fd0\u884c");
		}
	}

	public void Send(JObject obj)
	{
		// When there is no connected client the object is dropped without an error.
		if (m_current_client != null && m_current_client.Connected)
		{
			// Each outgoing message is the JSON text with the same suffix that ReceiveMessage
			// splits on, encoded with Encoding.Default.
			byte[] bytes = Encoding.Default.GetBytes(obj.ToString() + "#Systemhzcryp");
			NetworkStream stream = m_current_client.GetStream();
			stream.Write(bytes, 0, bytes.Length);
			LogListViewer.Instance.AddLogToBackServer(LoggerLevel.debug, obj.ToString() + "#Systemhzcryp");
		}
	}

	private void ReceiveMessage(object obj)
	{
		TcpClient client = (TcpClient)obj;
		NetworkStream stream = client.GetStream();
		// 102400 bytes is 100 × 1024; the largest chunk one Read can return.
		byte[] array = new byte[102400];
		int bytesRead = 0;
		// Keeps a character split between two reads, and the text of a message not yet ended.
		Decoder decoder = Encoding.UTF8.GetDecoder();
		string pending = "";
		while (m_is_running && client.Connected)
		{
			try
			{
				// One Read returns whatever bytes are available. A chunk can hold part of a
				// message or several messages; each message, up to and with its suffix, is queued.
				bytesRead = stream.Read(array, 0, array.Length);
				// A zero-byte read means the peer closed the stream, so the loop ends and the
				// client is closed.
				if (bytesRead == 0)
				{
					break;
				}
				char[] chars = new char[decoder.GetCharCount(array, 0, bytesRead)];
				pending += new string(chars, 0, decoder.GetChars(array, 0, bytesRead, chars, 0));
				int end;
				// Ordinal search. For example, pending "A#Systemhzcryp{B" queues "A#Systemhzcryp"
				// with its suffix and keeps "{B" for the next read.
				while ((end = pending.IndexOf("#Systemhzcryp", StringComparison.Ordinal)) >= 0)
				{
					m_message_queue.Enqueue(new TCPMessage(client, pending.Substring(0, end + "#Systemhzcryp".Length)));
					pending = pending.Substring(end + "#Systemhzcryp".Length);
				}
			}
			catch (Exception ex)
			{
				// After Stop, errors from the closed stream are ignored; while running they are
				// logged and the loop retries as long as the client reports connected.
				if (m_is_running)
				{
					LogListViewer.Instance.AddLogToBackServer(LoggerLevel.debug, $"服务端连接错误: {ex}");
					LogListViewer.Instance.AddLogToBackServerAndTraceMessageBox("激活状态异常。");
				}
			}
		}
		client.Close();
	}

	private void HandleMessages()
	{
		while (m_is_running)
		{
			TCPMessage result;
			// The handler runs on this thread, not the UI thread; an empty queue is polled every 2
			// ms.
			if (m_message_queue.TryDequeue(out result))
			{
				m_handler.Handle(result);
			}
			else
			{
				Thread.Sleep(2);
			}
		}
	}
}

public partial class AboutForm : Window
{
	/// <summary>
	/// Image file under the startup folder that SetPara deletes, regenerates and displays.
	/// </summary>
	private string m_qr_path = "";

	/// <summary>
	/// Code currently shown as active: "--" at start, "" after falling back to trial.
	/// ChangeParameter keeps the button disabled while the box equals it.
	/// </summary>
	private string m_code = "--";

	/// <summary>
	/// Code FirstActive stores for the free period. Btn_ActiveClick treats a connected state with
	/// any other code as already activated.
	/// </summary>
	private string m_default = "8888888888888888";

	/// <summary>
	/// Last abnormal-state text shown, so the same Info repeated raises no second message box.
	/// </summary>
	private string error_mes = "";

	public AboutForm()
	{
		InitializeComponent();
		ShowInTaskbar = false;
		Topmost = true;
		WindowStartupLocation = WindowStartupLocation.CenterScreen;
		ResizeMode = ResizeMode.NoResize;
		Width = 500.0;
		Height = 466.0;
		Assembly executingAssembly = Assembly.GetExecutingAssembly();
		TextBlock obj = version_text;
		obj.Text = obj.Text + "\t" + executingAssembly.GetName().Version.ToString();
		obj = time_text;
		// Build time is taken as the assembly file's last write time in general ("G") format.
		obj.Text += $"\t{File.GetLastWriteTime(GetType().Assembly.Location):G}";
		// Closing only hides the window unless the main window has shut down, so the same instance
		// can be shown again.
		Closing += ParameterForm_Closing;
		m_qr_path = System.Windows.Forms.Application.StartupPath + "/hzdata/hw.png";
		Title = "关于";
	}

	public void ShowWindows()
	{
		Owner = MainWindow.Instance;
		Name = "AboutForm";
		ShowDialog();
	}

	private void ParameterForm_Closing(object sender, CancelEventArgs e)
	{
		if (!MainWindow.s_shut_downed)
		{
			e.Cancel = true;
			Visibility = Visibility.Hidden;
		}
	}

	private void OkClick(object sender, RoutedEventArgs e)
	{
		Visibility = Visibility.Hidden;
	}

	public void SetPara(JObject json)
	{
		bool flag = false;
		// Active: regenerate the QR only if the file is missing. Inactive: delete it and always
		// regenerate.
		if ((bool)json["Active"])
		{
			if (!File.Exists(m_qr_path))
			{
				flag = true;
			}
		}
		else
		{
			if (File.Exists(m_qr_path))
			{
				File.Delete(m_qr_path);
			}
			flag = true;
		}
		if (flag)
		{
			Proxyer.Instance.GetCmdParam("CreateQR", json["QRInfo"].ToString());
		}
		// Checked again after generation; if the file still doesn't exist the state is left
		// untouched.
		if (!File.Exists(m_qr_path))
		{
			LogListViewer.Instance.AddLogToBackServer(LoggerLevel.critical, "激活码获取异常: " + m_qr_path);
			return;
		}
		qrencode_ico.Source = new BitmapImage(new Uri(m_qr_path, UriKind.Absolute));
		// The tooltip shows a 300×300 copy scaled nearest-neighbour so the QR modules stay sharp.
		Image val = new Image();
		val.Width = 300.0;
		val.Height = 300.0;
		Image val2 = val;
		val2.Source = new BitmapImage(new Uri(m_qr_path, UriKind.Absolute));
		RenderOptions.SetBitmapScalingMode(val2, BitmapScalingMode.NearestNeighbor);
		qrencode_ico.ToolTip = val2;
		UpdateActiveState(json, flag: true);
	}

	private void ChangeParameter(object sender, TextChangedEventArgs e)
	{
		btn_active.IsEnabled = false;
		TextBox obj = sender as TextBox;
		int length = obj.Text.Length;
		// The button is enabled only for 15 or 16 characters that differ from m_code. For example,
		// a 16-character hex key entered while m_code is "--" enables it.
		if (!(m_code == obj.Text) && 15 <= length && length <= 16)
		{
			btn_active.IsEnabled = true;
		}
	}

	private void Btn_ActiveClick(object sender, RoutedEventArgs e)
	{
		if (!MainWindow.Instance.HasSystem())
		{
			LogListViewer.Instance.AddLogToBackServerAndErrorMessageBox("核心组件启动异常，激活失败");
		}
		else if (MainWindow.IsConnected && m_code != m_default)
		{
			code_text.Text = m_code;
			LogListViewer.Instance.AddLogToBackServerAndTraceMessageBox("已激活，不可重复激活");
		}
		else
		{
			// The typed code is written to the registry before it is checked.
			Utility.WriteToRegistry("code", code_text.Text, "Software\\SolviTia\\ZenlaRia_Data");
			CheckActiveClick(code_text.Text);
		}
	}

	public void SetActiveState()
	{
		if (!MainWindow.Instance.HasSystem())
		{
			LogListViewer.Instance.AddLogToBackServer(LoggerLevel.warn, "服务端连接错误");
			LogListViewer.Instance.AddLogToBackServer(LoggerLevel.debug, "单机开发");
			btn_active.IsEnabled = false;
			during_used.Text = "试用";
			MainWindow.Instance.ActivateSoft(false);
			return;
		}
		JObject val = new JObject();
		val["Cmd"] = 1;
		val["Active"] = MainWindow.IsConnected;
		MainWindow.Instance.GetTcpServer().Send(val);
	}

	public void CheckActiveClick(string encry)
	{
		code_text.Text = encry;
		// Keys under 10 characters are rejected locally and the form goes through the same
		// inactive path as a failed check.
		if (encry.Length < 10)
		{
			JObject val = new JObject();
			val["Active"] = false;
			UpdateActiveState(val);
			btn_active.IsEnabled = false;
			LogListViewer.Instance.AddLogToBackServerAndWarrningMessageBox("密钥长度不正确，请重新输入");
			return;
		}
		JObject val2 = new JObject();
		val2["Cmd"] = 2;
		try
		{
			// Parsed as hexadecimal, e.g. "FF" becomes 255. Non-hex text or more than 16 digits
			// throws, so nothing is sent.
			val2["Code"] = Convert.ToUInt64(encry, 16);
		}
		catch (Exception)
		{
			val2["Code"] = "";
			LogListViewer.Instance.AddLogToBackServerAndErrorMessageBox("请输入正确的密钥");
			return;
		}
		MainWindow.Instance.GetTcpServer().Send(val2);
		// Other views stay disabled until UpdateWindowsState re-enables them.
		MainWindow.GetInstance().DisableExceptView(true);
		MainWindow.Instance.ThreadActionNoProgress(delegate
		{
			Thread.Sleep(2000);
		});
	}

	public void UpdateWindowsState(JObject data)
	{
		MainWindow.GetInstance().DisableExceptView(false);
		UpdateActiveState(data);
	}

	public void ActivedAbnormal(JObject data)
	{
		string text = data["Info"].ToString();
		if (!(error_mes == text))
		{
			error_mes = text;
			// Clock offset in seconds: positive asks to move the clock back, negative forward. For
			// example, -90061 reads 1 day, 1 hour, 1 minute, 1 second forward.
			long num = (long)data["time"];
			string text2 = "请向过去调整时间：";
			if (num < 0)
			{
				num = Math.Abs(num);
				text2 = "请向未来调整时间：";
			}
			TimeSpan timeSpan = TimeSpan.FromSeconds(num);
			text2 += $"\n{timeSpan.Days}日，{timeSpan.Hours}小时，{timeSpan.Minutes}分钟，{timeSpan.Seconds}秒，";
			LogListViewer.Instance.AddLogToBackServerAndErrorMessageBox($"设备激活状态异常：{text}，{text2}");
			during_used.Foreground = Brushes.Red;
			MainWindow.Instance.ActivateSoft(false);
		}
	}

	private bool ActiveState(JObject data, bool flag = false)
	{
		// Needs "code", "FTime" (seconds) and "Authday". The end date is FTime plus Authday days,
		// and remaining days are truncated toward zero.
		if (data != null && (bool)data["Active"])
		{
			code_text.Text = (m_code = data["code"].ToString());
			btn_active.IsEnabled = false;
			DateTime dateTime = Utility.ConvertSecondsToDateTime((long)data["FTime"]);
			DateTime dateTime2 = dateTime.AddDays((int)data["Authday"]);
			during_used.Text = dateTime.ToString("yyyy年MM月dd日") + " - " + dateTime2.ToString("yyyy年MM月dd日");
			TimeSpan timeSpan = dateTime2 - DateTime.Now;
			Utility.WriteToRegistry("code", m_code, "Software\\SolviTia\\ZenlaRia_Data");
			// flag false shows a message box with the granted days; flag true only logs the days
			// left.
			if (!flag)
			{
				LogListViewer.Instance.AddLogToBackServerAndTraceMessageBox($"已激活 {(int)data["Authday"]} 天使用期");
			}
			else
			{
				LogListViewer.Instance.AddLogToBackServer(LoggerLevel.trace, $"激活时长剩余 {(int)timeSpan.TotalDays} 天");
			}
			return true;
		}
		LogListViewer.Instance.AddLogToBackServerAndWarrningMessageBox("激活码输入错误，请重新输入正确的激活码");
		return false;
	}

	private void UpdateActiveState(JObject data, bool flag = false)
	{
		if (data != null)
		{
			if ((bool)data["Active"])
			{
				// The incoming object is replaced by ActivateSoft(true)'s result, and ActiveState
				// reads its fields from that. If ActiveState fails, the trial path below runs.
				data = MainWindow.Instance.ActivateSoft(true);
				if (ActiveState(data, flag))
				{
					return;
				}
			}
			btn_active.IsEnabled = true;
			during_used.Text = "试用";
			code_text.Text = (m_code = "");
			MainWindow.Instance.ActivateSoft(false);
			// FirstActive may still grant the free period; the trial or failure message appears
			// only when it doesn't.
			if (!FirstActive(data))
			{
				if (flag)
				{
					LogListViewer.Instance.AddLogToBackServerAndTraceMessageBox("软件未激活，进入试用模式。");
				}
				else
				{
					LogListViewer.Instance.AddLogToBackServerAndTraceMessageBox("激活失败");
				}
			}
		}
		else
		{
			LogListViewer.Instance.AddLogToBackServer(LoggerLevel.critical, "激活码获取异常");
		}
	}

	private bool FirstActive(JObject data)
	{
		Proxyer.Instance.BeginCmd(CommandType.kSoftActivedCmd);
		JObject val = Proxyer.Instance.SetAndGetCmdParam("CheckFirst", "");
		// Both CheckFirst and ActivateSoft(true) must report Active. The caller's data object is
		// then filled with m_default, the returned Time and 90 days.
		if (val != null && val["Active"] != null && (bool)val["Active"])
		{
			JObject val2 = MainWindow.Instance.ActivateSoft(true);
			if (val2 != null && (bool)val2["Active"])
			{
				data["Active"] = true;
				data["code"] = m_default;
				data["FTime"] = Convert.ToUInt64(val["Time"].ToString());
				data["Authday"] = 90;
				ActiveState(data, flag: true);
				if (val["First"] != null)
				{
					LogListViewer.Instance.AddLogToBackServer(LoggerLevel.info, "首次安装自动获取免费使用天数");
				}
				return true;
			}
		}
		return false;
	}

	private void Btn_ReActiveClick(object sender, RoutedEventArgs e)
	{
		MessageBoxResult messageBoxResult = System.Windows.MessageBox.Show("是否需要将激活状态重置? \n该操作会导致当前激活码失效，需要重新激活", "激活", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
		if (messageBoxResult == MessageBoxResult.OK)
		{
			messageBoxResult = System.Windows.MessageBox.Show("(再次确认) 是否需要将激活状态重置? \n该操作会导致当前激活码失效，需要重新激活", "激活", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
			// The reset goes out only after two confirmations and while the core system is
			// present; the form is then set to inactive locally.
			if (messageBoxResult == MessageBoxResult.OK && MainWindow.Instance.HasSystem())
			{
				JObject obj = new JObject();
				obj["Cmd"] = 3;
				MainWindow.Instance.GetTcpServer().Send(obj);
				MainWindow.Instance.ThreadActionNoProgress(delegate
				{
					Thread.Sleep(2000);
				});
				JObject val = new JObject();
				val["Active"] = false;
				UpdateActiveState(val, flag: true);
				btn_active.IsEnabled = false;
			}
		}
	}
}
