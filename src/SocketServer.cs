/*
 * Runs a TCP command server on the local loopback interface. A long-running task accepts
 * connections and gives each its own ReceiveThread and SocketReceiver. Each receiver reads bytes,
 * decodes them as UTF-8 and cuts the stream into #CTM-terminated commands, which go to
 * DataReceived on separate tasks. Once the listener exists, further startServer calls return at
 * once, even after stopServer.
 */
using System;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace ZenlaRia
{
    public class SocketServer
    {
        public static int mReceiveThreadId;

        private Task mAcceptTask = null;
        private Socket mTcpServer = null;

        public void startServer()
        {
            if (mTcpServer != null)
            {
                return;
            }

            mTcpServer = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            IPAddress xy_ip = IPAddress.Parse("127.0.0.1");
            IPEndPoint xy_port = new IPEndPoint(xy_ip, 5500);
            mTcpServer.Bind(xy_port);
            // 设置监听队列中允许等待的请求数量为0，以便禁用监听队列
            // 用于判断该serverSocket是否是再被监听的
            mTcpServer.Listen(0);
            // Accept blocks, so the loop runs on its own long-running task rather than on the
            // caller's thread.
            mAcceptTask = Task.Factory.StartNew(doAcceptWork, TaskCreationOptions.LongRunning);
            Console.WriteLine("等待接收");
        }

        public void stopServer()
        {
            if (mAcceptTask != null)
            {
                // Closing the listener makes the blocked Accept fail, and the accept loop then
                // ends through its SocketException handler.
                mTcpServer.Close();
            }
        }
        private void doAcceptWork()
        {
            while (true)
            {
                try
                {
                    Socket newSocket = mTcpServer.Accept();
                    Console.WriteLine("接收到连接");
                    ReceiveThread receiveThread = new ReceiveThread();
                    // From here the connection's socket belongs to its ReceiveThread; the accept
                    // loop keeps no reference to it.
                    receiveThread.start(newSocket);
                }
                catch (SocketException)
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine("监听异常，退出服务器");
                    Console.ResetColor();
                    return;
                }
            }
        }

        private class ReceiveThread
        {

            SocketReceiver agreementCypWeld = new SocketReceiver();
            private Socket mSocket;
            public async void start(Socket aSocket)
            {
                mSocket = aSocket;
                // start is async void: it returns to the accept loop at this await, while reading
                // continues on a long-running task.
                await Task.Factory.StartNew(doReceiveWork, TaskCreationOptions.LongRunning);
            }
            private void doReceiveWork()
            {
                int receiveCount = 0;
                string lastCmdBuffer = "";
                // Keeps the bytes of a character split between two reads until the rest arrives.
                System.Text.Decoder decoder = System.Text.Encoding.UTF8.GetDecoder();
                while (true)
                {
                    try
                    {
                        byte[] message = new byte[1024];
                        int rec = mSocket.Receive(message, SocketFlags.None);
                        char[] chars = new char[decoder.GetCharCount(message, 0, rec)];
                        string currentCmd = new string(chars, 0, decoder.GetChars(message, 0, rec, chars, 0));
                        // Empty reads count up and any data resets the count. Once more than ten
                        // empty reads in a row have been counted, the next read ends the loop
                        // whatever it returned.
                        if (receiveCount > 10)
                        {
                            lastCmdBuffer = "";
                            return;
                        }
                        if (currentCmd == "")
                        {
                            receiveCount++;
                            continue;
                        }
                        receiveCount = 0;
                        lastCmdBuffer += currentCmd;
                        // Each complete command, terminator included, is cut off and dispatched,
                        // while a trailing partial command stays buffered: "A#CTMB#C" dispatches
                        // "A#CTM" and keeps "B#C".
                        while (lastCmdBuffer.IndexOf("#CTM", StringComparison.Ordinal) >= 0)
                        {
                            int endIndex = lastCmdBuffer.IndexOf("#CTM", StringComparison.Ordinal);
                            string cmd = lastCmdBuffer.Substring(0, endIndex + 4);
                            // 直接使用Task.Run并传入lambda表达式
                            lastCmdBuffer = lastCmdBuffer.Substring(endIndex + 4);
                            // Commands run on thread-pool tasks that are not awaited, so several
                            // can run at once and finish out of order.
                            Task.Run(() => agreementCypWeld.DataReceived(cmd, mSocket));
                        };
                    }
                    catch (SocketException)
                    {
                        Console.ForegroundColor = ConsoleColor.Red;
                        //接收消息异常代表该客户端异常
                        Console.WriteLine("监听异常，退出某一个客户端的连接");
                        Console.ResetColor();
                        // A socket error ends only this connection's loop, and the socket is not
                        // closed here.
                        return;
                    }
                }
            }
        }
    }
}
