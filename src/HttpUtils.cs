/*
 * Sends JSON-RPC 2.0 messages as HTTP POST requests to a local service on port 5060 and prints the
 * replies to the console. post encodes the body, writes it, reads the whole reply in the same
 * encoding, and turns any exception inside its try block into an empty string. The three helpers
 * each build a JObject, serialize it, and pass the text to post, so post is the only member that
 * touches the network.
 */
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace ZenlaRia
{

    class HttpUtils
    {

        public static string post(String uri, String postData, String encoding = "utf-8")
        {
            string result = string.Empty;

            // The encoding is resolved outside the try block, so an unknown encoding name or a
            // null postData throws to the caller instead of giving an empty result.
            byte[] postDataBytes = Encoding.GetEncoding(encoding).GetBytes(postData);
            try
            {
                //创建HttpWebRequest对象,指定服务地址及端口
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(new Uri(uri));
                req.Method = "post";
                //要提交的请求参数类型,可用于服务器端的过滤
                req.ContentType = "application/json";
                // ContentLength counts bytes, not characters: for example, two Chinese characters
                // encoded as utf-8 are 6 bytes.
                req.ContentLength = postDataBytes.Length;

                //写入要提交的参数
                using (Stream outStream = req.GetRequestStream())
                {
                    outStream.Write(postDataBytes, 0, postDataBytes.Length);
                }

                //方法请求处理
                using (HttpWebResponse response = (HttpWebResponse)req.GetResponse())
                using (Stream stream = response.GetResponseStream())
                {
                    // With no response stream, result stays empty.
                    if (stream != null)
                    {
                        using (StreamReader reader = new StreamReader(stream, encoding: Encoding.GetEncoding(encoding)))
                        {
                            result = reader.ReadToEnd();
                        }
                    }
                }
                // Abort runs only on success.
                req.Abort();
            }
            catch (Exception e)
            {
                // An error status throws with the server's response, which is closed here.
                (e as WebException)?.Response?.Close();
                // A failed connection, a timeout and an error status all end here, so callers
                // cannot tell a failure from a reply with an empty body.
                result = String.Empty;
            }

            return result;

        }

        /// <summary>
        /// On success the params are the path and 1; on failure they are an empty string and 0, and
        /// the path is dropped.
        /// </summary>
        public static void ReplaySavePath(Boolean aIsSuccess, string path)  //回复csharp加载文件路径
        {
            JObject message = new JObject
            {
                { "id", 0 },
                { "jsonrpc", "2.0" },
                { "method", "LoadIfcFile" },
                { "params",
                    new JArray() { aIsSuccess ? path : "", aIsSuccess ? 1 : 0 }
                }
            };


            // The reply is printed even when post failed, which shows as an empty line.
            string responsedata = post("http://localhost:5060/fsNc", message.ToString(), "utf-8");

            System.Console.WriteLine(responsedata);
            System.Console.WriteLine(message.ToString());
        }

        public static void ReplayMessage(string amessage)  //html打印信息
        {
            JObject message = new JObject
            {
                { "id", 0 },
                { "jsonrpc", "2.0" },
                { "method", "LogoneMsg" },
                { "params",
                    new JArray() {
                        0,//0代表追加信息 1 替换信息
                        amessage,
                        "CTM",
                        4  //2:Waring 4: Normal  0: Error
                    }
                }
            };


            // Log text goes to the fsLog endpoint, while the load and close messages go to fsNc.
            string responsedata = post("http://localhost:5060/fsLog", message.ToString(), "utf-8");

            System.Console.WriteLine(responsedata);
            System.Console.WriteLine(message.ToString());
        }

        public static void SendCloseMessage()
        {
            // This message has no params member, only id, jsonrpc and method.
            JObject message = new JObject
            {
                { "id", 0 },
                { "jsonrpc", "2.0" },
                { "method", "ClosePointCloudReconstruction" }
            };


            string responsedata = post("http://localhost:5060/fsNc", message.ToString(), "utf-8");
            System.Console.WriteLine(responsedata);
        }
    }
}
