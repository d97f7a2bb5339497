/*
 * Holds two TCP client connections and the handlers that consume what they receive. HzTcpClient
 * connects once, reads length-prefixed text messages on its own thread and queues them. A second
 * thread passes each queued message to the registered MessageHandlerBase, and connection changes
 * are published through Proxyer under UnityConnected. TcpClientForEthercat connects the same way
 * but handles each raw read inline: it calls the registered handler, then its own Send with a null
 * object. In that flow MessageHandlerForEthercat decodes a binary frame into per-slave fields and
 * writes a fixed binary frame back on the client it last saw.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using ZenlaRia;
using System.Threading.Tasks;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Diagnostics;
using Prism.DryIoc;

namespace ZenlaRia
{
	class TGuid
	{
		private Guid m_uuid;

		public TGuid()
		{

		}

		public static TGuid CreateUuid()
		{
			TGuid guid = new TGuid();
			guid.m_uuid = Guid.NewGuid();
			return guid;
		}

		public string toString()
		{
			// Produces the upper-case hyphenated GUID text wrapped in braces.
			return "{" + this.m_uuid.ToString().ToUpper() + "}";
		}

		public static TGuid fromString(string str)
		{
			TGuid guid = new TGuid();
			str.Replace("{", string.Empty);
			str.Replace("}", string.Empty);
			guid.m_uuid = Guid.Parse(str);
			return guid;
		}
	}
	/// <summary>
	/// Both clients start with this base handler, so until RegisterMessageHandler is called, text
	/// messages are only printed and Send writes nothing.
	/// </summary>
	public class MessageHandlerBase
	{
		public virtual void Handle(TCPMessage message)
		{
			Console.WriteLine("处理消息：" + message.message);
		}

		public virtual void Send(JObject obj)
		{

		}
	}

	class MessageHandlerForEthercat : MessageHandlerBase
	{
		private TcpClient m_current_client = null;
		public static bool m_need_to_update_view = false;
		public MessageHandlerForEthercat()
		{

		}

		/// <summary>
		/// Text-form messages carry no bytes and are ignored here.
		/// </summary>
		public override void Handle(TCPMessage msg)
		{
			if (msg.client == null || msg.byteLength == 0)
				return;
			m_current_client = msg.client;
			byte[] buffer = msg.byteMessage;
			int datalen = msg.byteLength;

			// At least 7 bytes are needed to read the 2-byte frame length stored at offsets 5 and
			// 6.
			if (datalen < 7 || datalen > buffer.Length)
				return;

			// The length is read in the machine's byte order through BitConverter; a frame shorter
			// than 9 bytes or longer than what was read is dropped, and bytes after the frame are
			// ignored.
			datalen = BitConverter.ToUInt16(buffer, 5);
			if (datalen < 9 || datalen > msg.byteLength)
				return;
			byte[] real_data = new byte[datalen];
			// The frame's final two bytes are not copied, so the last two entries of real_data
			// stay zero.
			Array.Copy(buffer, real_data, datalen - 2);
			Execute(real_data, datalen - 2);
		}

		void Execute(byte[] valid_content, int length)
		{
			JObject result = new JObject();
			// Header layout: bytes 0-1 message id, 2 source, 3 destination, 4 type, 5-6 total
			// frame length.
			result["MesID"] = BitConverter.ToUInt16(valid_content, 0);
			result["SourceDeviceIndex"] = valid_content[2];
			result["DestinationDeviceIndex"] = valid_content[3];
			result["Type"] = valid_content[4];

			//从消息队列中获取消息包 
			UInt16 content_len = BitConverter.ToUInt16(valid_content, 5); //消息队列头共九个字节:其中四字节为源目标地址，一字节为类型，两字节全长
			if (content_len < 9)
			{
				LogListViewer.Instance.AddLogToBackServer(LoggerLevel.err, "数据帧总长度无效，接收数据无效，等待下一次发送");
				return;
			}
			// For example, a frame length of 48 leaves 39 bytes of sub-packet data.
			UInt16 valid_content_len = (UInt16)(content_len - 9);                           //加上类型、索引等信息，子包的实际有效字节数
																							//还包含两字节的子包长度，这里在从队列头后面算起
			JArray value = new JArray();
			// Sub-packets start right after the 7-byte header, with the command byte at index and
			// the sub-packet length at index+1.
			int index = 7;
			do
			{
				JObject item = new JObject();
				// Each sub-packet is read up to index+38, so that byte must lie inside the array.
				if (index + 38 >= valid_content.Length)
				{
					LogListViewer.Instance.AddLogToBackServer(LoggerLevel.err, "子区数据帧长度无效，接收数据无效，等待下一次发送");
					return;
				}
				UInt16 sub_length = BitConverter.ToUInt16(valid_content, index + 1); //子包长度
				// A zero length is rejected because index would not advance, and a length above
				// the remaining count would overrun it.
				if (sub_length == 0 || sub_length > valid_content_len)
				{
					LogListViewer.Instance.AddLogToBackServer(LoggerLevel.err, "子区数据帧长度无效，接收数据无效，等待下一次发送");
					return;
				}
																					 //从子包开始读，预留俩字节的子包长度
				item["NeedReply"] = valid_content[index + 37];
				// A sub-packet passes when its last byte is 0xFF or its NeedReply byte is 0.
				byte crc = valid_content[index + 38];

				if (0xFF != crc && 0 != (UInt16)item["NeedReply"])
				{
					LogListViewer.Instance.AddLogToBackServer(LoggerLevel.err, "子区数据帧总长度校验失败，接收数据无效，等待下一次发送");
					return;
				}

				item["Cmd"] = valid_content[index];
				item["SlaveAdd"] = BitConverter.ToUInt16(valid_content, index + 2);
				item["Statue1"] = BitConverter.ToUInt16(valid_content, index + 4);
				item["Statue2"] = BitConverter.ToUInt16(valid_content, index + 6);
				item["SynchID"] = valid_content[index + 8];
				item["BufferRemain"] = BitConverter.ToUInt16(valid_content, index + 9);
				// The fields are read at fixed offsets from index; the 8-byte Acc and Jerk values
				// end at index+36, just before NeedReply and the check byte.
				item["Pos"] = BitConverter.ToInt32(valid_content, index + 11);
				item["Speed"] = BitConverter.ToInt32(valid_content, index + 15);
				item["Tor"] = BitConverter.ToInt16(valid_content, index + 19);
				item["Acc"] = BitConverter.ToInt64(valid_content, index + 21);
				item["Jerk"] = BitConverter.ToInt64(valid_content, index + 29);
				//去掉子包和协议包头长度，剩余实际子包长度
				valid_content_len -= sub_length;
				//移动取包index
				index += sub_length;

				value.Add(item);
			} while (valid_content_len > 0);

			result["slaves"] = value;
		}

		/// <summary>
		/// Copies data into buf at offs and returns the offset just past it, so calls chain to
		/// build a frame.
		/// </summary>
		private int AddDataToBytes(byte[] buf, int offs, byte[] data)
		{
			Array.Copy(data, 0, buf, offs, data.Length);
			return offs + data.Length;
		}

		private byte[] CreateOneByteData(byte data)
		{
			return new byte[] { data };
		}

		/// <summary>
		/// The obj argument is not read; the same fixed frame is written each time, and only after
		/// Handle has recorded a connected client.
		/// </summary>
		public override void Send(JObject obj)
		{
			if (m_current_client != null && m_current_client.Connected)
			{
				byte[] bytes = new byte[1024];
				int index = AddDataToBytes(bytes, 0, BitConverter.GetBytes((UInt16)0));
				index = AddDataToBytes(bytes, index, CreateOneByteData(1)); //源
				index = AddDataToBytes(bytes, index, CreateOneByteData(100)); //目标
				index = AddDataToBytes(bytes, index, CreateOneByteData(1)); //type 1
				index = AddDataToBytes(bytes, index, BitConverter.GetBytes((UInt16)0)); //帧的长度，等遍历内部数据结束填充
				int flag = 7;

				for (int i = 0; i < 1; i++)
				{
					index = AddDataToBytes(bytes, index, CreateOneByteData(1)); //wr
					index = AddDataToBytes(bytes, index, BitConverter.GetBytes((UInt16)0)); //子区长度
					index = AddDataToBytes(bytes, index, CreateOneByteData(1)); //ser to device
					index = AddDataToBytes(bytes, index, BitConverter.GetBytes((UInt16)1)); //slaveadd
					index = AddDataToBytes(bytes, index, BitConverter.GetBytes((UInt16)1)); //statue1
					index = AddDataToBytes(bytes, index, CreateOneByteData(1)); //statue2
					index = AddDataToBytes(bytes, index, BitConverter.GetBytes((UInt16)0)); //SynchID
					index = AddDataToBytes(bytes, index, BitConverter.GetBytes((Int32)0)); //bufferremain
					index = AddDataToBytes(bytes, index, CreateOneByteData(0)); //head
					index = AddDataToBytes(bytes, index, CreateOneByteData(255)); //crc
																				  //add total content len
					AddDataToBytes(bytes, flag + 1, BitConverter.GetBytes((UInt16)(index - flag)));
					flag += (UInt16)(index - flag);
				}
				//时间戳 4byte
				//add total content len
				index = AddDataToBytes(bytes, index, BitConverter.GetBytes((UInt16)0));
				// Two trailing zero bytes bring the frame to 26 bytes, and that total is patched
				// into header offsets 5-6 before the 26 bytes are copied out and sent.
				AddDataToBytes(bytes, 5, BitConverter.GetBytes((UInt16)index));
				//填充总的数据长度

				byte[] real_data = new byte[index];
				Array.Copy(bytes, real_data, index);
				NetworkStream stream = m_current_client.GetStream();
				stream.Write(real_data, 0, real_data.Length);
			}
		}

		private void OnLoadView(object obj)
		{
			m_need_to_update_view = true;
		}
	}



	public class HzTcpClient
	{
		private bool m_is_running = false;
		private TcpClient m_current_client = null;
		private int _port = 0;
		private string _host = "127.0.0.1";
		/// <summary>
		/// Stays true until the first connection succeeds; GetState polls it.
		/// </summary>
		private bool m_state = true;
		private SynchronizationContext m_syn_context;
		private ConcurrentQueue<TCPMessage> m_message_queue;
		private Thread m_listener_thread;
		private Thread m_message_handler_thread;
		private Thread m_client_thread;
		private MessageHandlerBase m_handler;

		public HzTcpClient() : this("127.0.0.1", 9000)
		{

		}
		public HzTcpClient(int port) : this("127.0.0.1", port)
		{

		}

		/// <summary>
		/// Connecting starts inside the constructor, so messages that arrive before
		/// RegisterMessageHandler go to the base handler; the context captured here is used for
		/// Post in Listen.
		/// </summary>
		public HzTcpClient(string host, int port)
		{
			_host = host;
			_port = port;
			m_syn_context = SynchronizationContext.Current;
			m_handler = new MessageHandlerBase();
			m_message_queue = new ConcurrentQueue<TCPMessage>();
			Start();
		}

		~HzTcpClient()
		{
			Stop();
		}

		public void RegisterMessageHandler(MessageHandlerBase handler)
		{
			m_handler = handler;
		}

		/// <summary>
		/// Blocks the caller in 50 ms steps until the connection succeeds (m_state false) or fails
		/// (m_is_running false); it returns true only on success.
		/// </summary>
		public bool GetState()
		{
			while (m_is_running && m_state)
			{
				Thread.Sleep(50);
			}
			return m_is_running;
		}

		/// <summary>
		/// A second call while running does nothing.
		/// </summary>
		public void Start()
		{
			if (m_is_running) return;

			m_is_running = true;
			m_listener_thread = new Thread(Listen);
			m_message_handler_thread = new Thread(HandleMessages);
			m_listener_thread.Start();
			m_message_handler_thread.Start();
		}

		/// <summary>
		/// Setting m_is_running false lets HandleMessages leave its loop within one 2 ms sleep, so
		/// the Join calls can return.
		/// </summary>
		public void Stop()
		{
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
		/// <summary>
		/// Makes a single connection attempt: the break leaves the loop after either outcome. A
		/// failure clears m_is_running, which ends HandleMessages and releases GetState.
		/// </summary>
		private void Listen()
		{
			while (m_is_running)
			{
				try
				{
					m_current_client = new TcpClient();
					m_current_client.Connect(_host, _port);

					// Waits for the log viewer to exist before posting the success message to it.
					while (LogListViewer.Instance == null)
					{
						Thread.Sleep(20);
					}
					m_syn_context.Post(_ =>
					{
						LogListViewer.Instance.AddLogToBackServer(LoggerLevel.debug, "服务端连接成功");
					}, null);

					m_client_thread = new Thread(ReceiveMessage);
					m_client_thread.Start(m_current_client);

					// Cleared only after the receive thread has started, so GetState returns true
					// with reading already under way.
					m_state = false;

					var connect = new JObject();
					connect["Connected"] = true;
					Proxyer.Instance.SetAppData("UnityConnected", connect.ToString());
				}
				catch (Exception ex)
				{
					m_is_running = false;
					m_current_client.Close();
					LogListViewer.Instance?.AddLogToBackServer(LoggerLevel.debug, ex.Message + ex.StackTrace);
				}
				break;
			}
		}

		public void Send(JObject obj)
		{
			if (m_current_client != null && m_current_client.Connected)
			{
				NetworkStream stream = m_current_client.GetStream();
				// Each message goes out as a 4-byte length prefix (machine byte order) followed by
				// the text and its #HzUnity suffix, the framing ReceiveMessage expects.
				byte[] send_bytes = Encoding.Default.GetBytes(obj.ToString() + "#HzUnity");
				byte[] send_head = BitConverter.GetBytes(send_bytes.Length);
				stream.Write(send_head, 0, send_head.Length);
				Task.Delay(30);
				stream.Write(send_bytes, 0, send_bytes.Length);
				LogListViewer.Instance.AddLogToBackServer(LoggerLevel.debug, obj.ToString() + "#HzUnity");
			}
		}

		private void ReceiveMessage(object obj)
		{
			TcpClient client = (TcpClient)obj;
			NetworkStream stream = client.GetStream();
			byte[] buffer = new byte[1024 * 10];
			int byte_read = 0;
			// Bytes read but not handed on yet: a read can hold part of a message or several.
			byte[] pending = new byte[0];
			while (m_is_running && client.Connected)
			{
				try
				{
					byte_read = stream.Read(buffer, 0, buffer.Length);
					if (byte_read == 0)
					{
						break;
					}
					pending = pending.Concat(buffer.Take(byte_read)).ToArray();
					// Each message is a 4-byte length prefix followed by that many bytes, as Send
					// writes them; the handler thread consumes the queue.
					while (pending.Length >= 4 && pending.Length - 4 >= BitConverter.ToUInt32(pending, 0))
					{
						// For example, 10 pending bytes with a prefix of 6 yield one 6-byte
						// message and leave pending empty; a prefix of 20 waits for more data.
						int length = (int)BitConverter.ToUInt32(pending, 0);
						string message = System.Text.Encoding.UTF8.GetString(pending, 4, length);
						m_message_queue.Enqueue(new TCPMessage(client, message));
						pending = pending.Skip(4 + length).ToArray();
					}
				}
				catch (Exception ex)
				{
					// Errors after Stop are not reported; the loop still ends once m_is_running or
					// Connected turns false.
					if (m_is_running)
					{
						LogListViewer.Instance.AddLogToBackServerAndWarrningMessageBox($"U服务端连接错误: {ex}");
					}
				}
			}
			// Reached when the peer closes (a read of 0), Stop is called or the connection drops;
			// listeners then see Connected false.
			client.Close();
			var connect = new JObject();
			connect["Connected"] = false;
			Proxyer.Instance.SetAppData("UnityConnected", connect.ToString());
		}

		/// <summary>
		/// A single consumer thread, so messages are handled in arrival order; it sleeps 2 ms
		/// whenever the queue is empty.
		/// </summary>
		private void HandleMessages()
		{
			while (m_is_running)
			{
				if (m_message_queue.TryDequeue(out TCPMessage tcpmsg))
					m_handler.Handle(tcpmsg);
				else
					Thread.Sleep(2);
			}
		}
	}


	public class TcpClientForEthercat
	{
		private bool m_is_running = false;
		private TcpClient m_current_client = null;
		private int _port = 0;
		private string _host = "127.0.0.1";
		private bool m_state = true;
		private SynchronizationContext m_syn_context;
		private Thread m_listener_thread;
		private Thread m_client_thread;
		private MessageHandlerBase m_handler;

		public TcpClientForEthercat() : this("127.0.0.1", 9000)
		{

		}
		public TcpClientForEthercat(int port) : this("127.0.0.1", port)
		{

		}

		public TcpClientForEthercat(string host, int port)
		{
			_host = host;
			_port = port;
			m_syn_context = SynchronizationContext.Current;
			m_handler = new MessageHandlerBase();
			Start();
		}

		~TcpClientForEthercat()
		{
			Stop();
		}

		public void RegisterMessageHandler(MessageHandlerBase handler)
		{
			m_handler = handler;
		}

		public bool GetState()
		{
			while (m_is_running && m_state)
			{
				Thread.Sleep(50);
			}
			return m_is_running;
		}

		public void Start()
		{
			if (m_is_running) return;

			m_is_running = true;
			m_listener_thread = new Thread(Listen);
			m_listener_thread.Start();
		}

		/// <summary>
		/// Only the listener thread is joined here.
		/// </summary>
		public void Stop()
		{
			m_is_running = false;
			if (m_listener_thread != null)
			{
				m_listener_thread.Join();
				m_listener_thread = null;
			}
		}
		private void Listen()
		{
			while (m_is_running)
			{
				try
				{
					m_current_client = new TcpClient();
					m_current_client.Connect(_host, _port);

					//禁用 Nagle 算法
					m_current_client.NoDelay = true;

					//设置缓冲区大小
					m_current_client.ReceiveBufferSize = 1024; //接收缓冲区大小
					m_current_client.SendBufferSize = 1024;    //发送缓冲区大小

					while (LogListViewer.Instance == null)
					{
						Thread.Sleep(20);
					}
					m_syn_context.Post(_ =>
					{
						LogListViewer.Instance.AddLogToBackServer(LoggerLevel.debug, "主站卡连接成功");
					}, null);

					m_client_thread = new Thread(ReceiveMessage);
					m_client_thread.Start(m_current_client);

					m_state = false;
				}
				catch (Exception ex)
				{
					m_is_running = false;
					m_current_client.Close();
					LogListViewer.Instance?.AddLogToBackServer(LoggerLevel.debug, ex.Message + ex.StackTrace);
				}
				break;
			}
		}

		public void Send(JObject obj)
		{
			// Delegates to the registered handler; with MessageHandlerForEthercat this writes its
			// fixed frame whatever obj holds.
			m_handler.Send(obj);
		}

		/// <summary>
		/// Throws when the client is missing or not connected; otherwise it reads and discards the
		/// bytes already buffered, so data that came before Loop starts is never decoded.
		/// </summary>
		public void ClearReceiveBuffer(TcpClient client)
		{
			if (client == null || !client.Connected)
				throw new InvalidOperationException("客户端未连接");

			NetworkStream stream = client.GetStream();
			byte[] tempBuffer = new byte[1024]; // 设置临时缓冲区大小

			// 清空数据
			while (stream.DataAvailable)
			{
				stream.Read(tempBuffer, 0, tempBuffer.Length);
			}
			m_syn_context.Post(_ =>
			{
				LogListViewer.Instance.AddLogToBackServer(LoggerLevel.debug, "接收缓冲区已清空");
			}, null);
		}

		private void ReceiveMessage(object obj)
		{
			TcpClient client = (TcpClient)obj;
			ClearReceiveBuffer(client);
			Loop();
			client.Close();
		}

		/// <summary>
		/// Each read becomes one TCPMessage, is decoded inline and answered at once with
		/// Send(null), giving one reply per read.
		/// </summary>
		private void Loop()
		{
			NetworkStream stream = m_current_client.GetStream();
			byte[] buffer = new byte[1024];
			int byte_read = 0;
			TCPMessage tcpmsg = new TCPMessage();

			// 创建并启动一个计时器来监控时间
			var watch = Stopwatch.StartNew();
			var lastTimeCheck = watch.ElapsedMilliseconds;

			// 初始化一个计时器来记录1秒内的循环次数
			Stopwatch countWatch = Stopwatch.StartNew();
			countWatch.Start();

			while (m_is_running && m_current_client.Connected)
			{
				try
				{
					byte_read = stream.Read(buffer, 0, buffer.Length);
					if (byte_read == 0)
					{
						break;
					}

					tcpmsg = new TCPMessage(m_current_client, buffer, byte_read);
				}
				catch (Exception ex)
				{
					LogListViewer.Instance.AddLogToBackServerAndWarrningMessageBox($"服务端连接中断:{ex}");
					// After an error the loop re-checks m_is_running and Connected rather than
					// leaving at once.
					continue;
				}
				// Reads shorter than the full 1024-byte buffer have their size written to the
				// console.
				if (byte_read != 1024)
				{
					Console.WriteLine(byte_read);
				}
				m_handler.Handle(tcpmsg);
				Send(null);
			}
			if (!m_current_client.Connected)
			{
				LogListViewer.Instance.AddLogToBackServerAndWarrningMessageBox($"服务端连接中断");
			}
		}
	}
}
