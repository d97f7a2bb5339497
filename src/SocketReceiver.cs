/*
 * Handles one text command from a socket client: the message is cut at its #CTM terminator, parsed
 * as JSON and dispatched on its integer Cmd field. Cmd 1 makes sure the save folder exists, marks
 * a command as received and replies with a JSON-RPC 2.0 message. Cmd 2 rewrites fields of a JSON
 * config file on disk and sends nothing back. Replies carry the same #CTM terminator and are sent
 * under a per-instance lock.
 */
using System;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;

namespace ZenlaRia
{
    class SocketReceiver
    {
        private readonly object tcpLock = new object();
        public static string SavePath = @"D:\fsdata\CTM";

        public const int CMD_Accepted_Parameter = 1;
        public const int CMD_Change_Config = 2;

        private string AppPath = System.AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Static, so one receipt on any connection makes IsReceived true for every instance; this
        /// class only ever sets it to true.
        /// </summary>
        private static bool isReceived = false;

        public SocketReceiver()
        {
        }

        public bool IsReceived()
        {
            if (isReceived)
            {
                return true;
            }
            return false;
        }
        /**
         *如果某一个客户端Socket有数据发送过来，则执行下面的代码
         */
        public void DataReceived(string msg, Socket aSocket)
        {
            JObject jsonCmd;
            int cmd;

            // 校验Json格式
            try
            {
                Console.WriteLine("接收到指令：" + msg);
                string jsonStr = GetFlagBefore(msg, "#CTM");
                jsonCmd = JObject.Parse(jsonStr);
                // The Cmd value is formatted back to text and then parsed, so both 1 and "1" work.
                // A missing Cmd gives an empty string, which fails to parse and is logged like bad
                // JSON.
                cmd = Int32.Parse($"{jsonCmd["Cmd"]}");
            }
            catch (Exception e)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("无效指令或指令异常，请检查指令格式是否正确" + "\n" + e.Message);
                Console.ResetColor();
                return;
            }

            try
            {
                // Any other Cmd value is ignored without a reply. Exceptions from either handler,
                // such as file errors, are logged by the catch below.
                switch (cmd)
                {
                    //验证指令格式
                    case CMD_Accepted_Parameter:
                        {
                            Console.WriteLine("解析指令成功！");
                            doCmd_Accepted_Parameter(aSocket, jsonCmd, false);
                            break;
                        }

                    case CMD_Change_Config:
                        {
                            Console.WriteLine("接收到指令2");
                            doCmd_Change_Config(aSocket, jsonCmd, false);
                            break;
                        }
                }
            }
            catch (Exception e)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("解析指令异常，请检查指令格式" + "\n" + e.Message);
                Console.ResetColor();
            }
        }

        /// <summary>
        /// Ignores the socket and the command content and sends no reply; it only overwrites fixed
        /// fields of the config file. The nested plain object must already exist, because otherwise
        /// its indexer returns null and the assignment throws.
        /// </summary>
        private void doCmd_Change_Config(Socket aSocket, JObject aJsonCmd, bool aEnableWork)
        {
            // Each separator is written as four backslashes, so the path holds doubled separators,
            // which Windows treats as single ones.
            string configFilePath = "D:\\\\fsdata\\\\PCR\\\\config\\\\config.json";
            // 读取JSON文件内容
            string jsonContent = System.IO.File.ReadAllText(configFilePath);

            // 解析JSON字符串为JObject对象
            JObject jsonObject = JObject.Parse(jsonContent);

            // 修改指定字段的值
            jsonObject["plain"]["iteration"] = 10;
            jsonObject["reconstructor_type"] = "projection_by_ransac";
            jsonObject["data_path"] = "D:\\data\\H\\4-111.pcd";
            jsonObject["roof_cloud_path"] = "D:\\data\\H\\4-111-seg.pcd";
            jsonObject["viewpoint_path"] = "D:\\data\\H\\4-111-cam.pcd";
            // 将修改后的JObject转换为字符串
            string updatedJson = jsonObject.ToString();

            // 将修改后的JSON字符串写入文件
            System.IO.File.WriteAllText(configFilePath, updatedJson);

            Console.WriteLine("JSON文件已更新");

        }

        /**
         *2DScan单纯扫描微模式 暂无其他功能
         */
        private void doCmd_Accepted_Parameter(Socket aSocket, JObject aJsonCmd, bool aIsSuccess)
        {
            // 判断默认输入文件夹目录是否存在 不存在则创建
            if (!System.IO.Directory.Exists(SavePath))
            {
                System.IO.Directory.CreateDirectory(SavePath);
                Console.WriteLine("模型存储文件夹不存在，已创建成功");
            }
            Console.WriteLine("JSON文件已更新");
            isReceived = true;
            // Forced to true, so the reply always carries the file path and 1.
            aIsSuccess = true;

            JObject res = new JObject{
                {"id",0},
                {"jsonrpc" , "2.0"},
                {"method" , "PostReconstructionRes"},
                {"params" , new JArray{aIsSuccess? "D:\\fsdata\\CTM\\tmp.stp" : "", aIsSuccess ? 1 : 0 } }
            };
            ReplyCmd(aSocket, res);
        }

        private string GetFlagBefore(string all, string flag)
        {
            // Returns the text before the first occurrence of flag, or the whole string when flag
            // is absent: "{...}#CTM" gives "{...}".
            int firstIndex = all.IndexOf(flag);
            if (firstIndex < 0) return all;
            return all.Substring(0, firstIndex);
        }

        private void ReplyCmd(Socket aSocket, JObject aReplyJson)
        {
            try
            {
                string replyStr = $"{aReplyJson}";
                // The #CTM suffix lets the client split replies the same way incoming commands are
                // split.
                byte[] socketBuffer = System.Text.Encoding.Default.GetBytes(replyStr + "#CTM");
                // The lock serialises sends, because each command of a connection runs in its own
                // task and several may reply at once.
                lock (tcpLock)
                {
                    aSocket.Send(socketBuffer);
                }
            }
            catch (Exception e)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(e.Message);
                Console.ResetColor();
            }
        }
    }
}
