/*
 * Turns text messages taken from the TCP receive queue into commands for the window. Handle cuts
 * each message at the configured suffix and parses the rest as JSON. It then posts Execute onto
 * the synchronization context captured when the handler was built, so the ribbon and log calls run
 * on that context's thread. Execute reads the numeric Cmd field and dispatches low codes to the
 * ribbon window, and codes at or above UnityPlan to ExecuteUnity. TCPMessage is the value carried
 * from receive threads to handlers, in either a text form or a byte form.
 */
using System;
using System.Net.Sockets;
using System.Text;
using ZenlaRia;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Media.Animation;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Threading;
using System.Security.Cryptography;
using System.Data;
using MMSDK;

namespace ZenlaRia
{
	/// <summary>
	/// Each constructor fills either message or byteMessage/byteLength and leaves the other fields
	/// null or zero, so a handler must read the form its sender used.
	/// </summary>
	public struct TCPMessage
	{
		public string message;
		public TcpClient client;
		public Socket sclient;	//not used in tcp
		public byte[] byteMessage;  //for 走心ethercat，因为C#很多车轮式的消息结构难以构建，所以直接发送字节数组
		public int byteLength;  //由于UDP传入的buffer长度为1024，所以必须指定实际数据长度

		public TCPMessage(Socket client, byte[] message, int length)
		{
			this.message = null;
			this.client = null;
			this.sclient = null;
			// The bytes are copied into a fresh 1024-byte array, so the caller may reuse its read
			// buffer at once; a length above 1024 makes Array.Copy throw.
			this.byteMessage = new byte[1024];
			this.byteLength = 0;

			this.sclient = client;
			Array.Copy(message, byteMessage, length);
			this.byteLength = length;
		}
		/// <summary>
		/// The text form keeps byteLength at 0, which MessageHandlerForEthercat.Handle treats as
		/// nothing to decode.
		/// </summary>
		public TCPMessage(TcpClient client, string message)
		{
			this.client = null;
			this.sclient = null;
			this.byteMessage = new byte[1024];
			this.byteLength = 0;

			this.client = client;
			this.message = message;
		}

		public TCPMessage(TcpClient client, byte[] message, int length)
		{
			this.message = null;
			this.client = null;
			this.sclient = null;
			this.byteMessage = new byte[1024];
			this.byteLength = 0;

			this.client = client;
			Array.Copy(message, byteMessage, length);
			this.byteLength = length;
		}
	}

	class MessageHandler : MessageHandlerBase
	{
		private TcpClient m_current_client = null;
		/// <summary>
		/// Taken from the constructing thread; on a thread with no context this is null and the
		/// Post in Handle cannot run.
		/// </summary>
		private SynchronizationContext m_syn_context;
		public static bool m_need_to_update_view = false;
		private string _suffix = "#Systemhzcryp";
		/// <summary>
		/// suf replaces the default suffix and must match what the sending side appends, or every
		/// message is rejected as invalid.
		/// </summary>
		public MessageHandler(string suf)
		{
			_suffix = suf;
			m_syn_context = SynchronizationContext.Current;
		}

		public override void Handle(TCPMessage msg)
		{
			m_current_client = msg.client;
			string message = msg.message;
			LogListViewer.Instance.AddLogToBackServer(LoggerLevel.debug, message);
			// Text after the first suffix is dropped; the link hands on one message at a time.
			int end_idx = message.IndexOf(_suffix);
			if (end_idx < 0)
			{
				LogListViewer.Instance.AddLogToBackServer(LoggerLevel.warn, "不合法的 TCP 命令：" + message);
				return;
			}
			// For example, with suffix "#S" the text {"Cmd":1}#S{"Cmd":2} becomes {"Cmd":1}.
			message = message.Substring(0, end_idx);
			JObject json_cmd;
			// A parse failure is logged and the message dropped; nothing is posted to the UI.
			try
			{
				json_cmd = JObject.Parse(message);
			}
			catch
			{
				LogListViewer.Instance.AddLogToBackServer(LoggerLevel.err, "不合法的 TCP 命令：" + message);
				return;
			}

			// Post returns at once, so the queue thread may take the next message before Execute
			// runs; each call posts its own parsed object.
			m_syn_context.Post(_ =>
			{
				Execute(json_cmd);
			}, null);
		}

		void Execute(JObject json_cmd)
		{
			// A missing Cmd gives null from ?.ToString(), so TryParse fails and the command is
			// only logged.
			if (!int.TryParse(json_cmd["Cmd"]?.ToString(), out int cmd_type))
			{
				LogListViewer.Instance.AddLogToBackServer(LoggerLevel.err, "不合法的 TCP 命令：" + json_cmd);
				return;
			}
			// Codes below UnityPlan that match no case fall to default and are ignored without a
			// log entry.
			if((cmd_type) >= (int)MMConst.PlanHMICmd.UnityPlan)
			{
				ExecuteUnity(json_cmd);
				return;
			}
			switch (cmd_type)
            {
				case (int)MMConst.PlanHMICmd.AboutInfo:
					MainWindowRibbon.Instance.SetAboutPara(json_cmd);
					break;
				case (int)MMConst.PlanHMICmd.WindowsState:
					MainWindowRibbon.Instance.UpdateWindowsState(json_cmd);
					break;
				case (int)MMConst.PlanHMICmd.ActivedAbnormal:
					MainWindowRibbon.Instance.ActivedAbnormal(json_cmd);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Writes to the client recorded by the most recent Handle call, so it has a target only
		/// after a message has arrived.
		/// </summary>
		void Send(JObject obj)
		{
			if(m_current_client.Connected)
			{
				string str = obj.ToString() + _suffix;
				byte[] send_bytes = Encoding.Default.GetBytes(str);
				NetworkStream stream = m_current_client.GetStream();
				stream.Write(send_bytes, 0, send_bytes.Length);
			}
		}

		private void OnLoadView(object obj)
		{
			m_need_to_update_view = true;
		}

		void ExecuteUnity(JObject json_cmd)
		{
			// Execute has already checked that Cmd parses as an integer before calling here.
			int cmd_type = int.Parse(json_cmd["Cmd"].ToString());
			switch(cmd_type)
			{
				case (int)MMConst.PlanEMCmd.InitInfo:
					LogListViewer.Instance.AddLogToBackServer(LoggerLevel.info, json_cmd["Result"].ToString());
					break;
				case (int)MMConst.PlanEMCmd.Check:
					break;
				case (int)MMConst.PlanEMCmd.SimulateKinenatics7TrsfUnity:
					// The whole command, not just one field, is forwarded as text under the
					// SevenTrsfUnity key.
					Proxyer.Instance.SetCmdParam("SevenTrsfUnity", json_cmd.ToString());
					break;
			}
		}
	}
}
