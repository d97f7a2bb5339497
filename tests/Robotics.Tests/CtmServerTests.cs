using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ZenlaRia.Tests
{
    /// <summary>The CTM command server as the program starts it: SocketServer on 127.0.0.1:5500.</summary>
    public class CtmServerFixture : IDisposable
    {
        public readonly SocketServer Server = new SocketServer();
        public readonly string SavePath = Path.Combine(Path.GetTempPath(), "ctm_" + Guid.NewGuid().ToString("N"));

        public CtmServerFixture()
        {
            SocketReceiver.SavePath = SavePath;
            Server.startServer();
        }

        public void Dispose()
        {
            Server.stopServer();
            if (Directory.Exists(SavePath)) Directory.Delete(SavePath, true);
        }
    }

    public class CtmServerTests : IClassFixture<CtmServerFixture>
    {
        // The path SocketReceiver names; on Linux it is one file name in the working folder.
        const string ConfigPath = "D:\\\\fsdata\\\\PCR\\\\config\\\\config.json";
        readonly CtmServerFixture m_fixture;

        public CtmServerTests(CtmServerFixture fixture) { m_fixture = fixture; }

        static Socket Connect()
        {
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.ReceiveTimeout = 5000;
            socket.Connect("127.0.0.1", 5500);
            return socket;
        }

        static JObject ReadReply(Socket socket)
        {
            var text = "";
            var buffer = new byte[1024];
            while (!text.Contains("#CTM"))
            {
                int n = socket.Receive(buffer);
                if (n == 0) break;
                text += Encoding.UTF8.GetString(buffer, 0, n);
            }
            return JObject.Parse(text.Substring(0, text.IndexOf("#CTM")));
        }

        [Fact]
        public void Cmd1CreatesSaveFolderAndReplies()
        {
            using var socket = Connect();
            socket.Send(Encoding.UTF8.GetBytes("{\"Cmd\":1}#CTM"));
            var reply = ReadReply(socket);
            Assert.Equal("PostReconstructionRes", (string)reply["method"]);
            Assert.Equal("D:\\fsdata\\CTM\\tmp.stp", (string)reply["params"][0]);
            Assert.Equal(1, (int)reply["params"][1]);
            Assert.True(Directory.Exists(m_fixture.SavePath));
        }

        [Fact]
        public void Cmd2RewritesReconstructionConfig()
        {
            File.WriteAllText(ConfigPath, "{\"plain\":{\"iteration\":3},\"keep\":5}");
            try
            {
                using var socket = Connect();
                socket.Send(Encoding.UTF8.GetBytes("{\"Cmd\":2}#CTM"));
                JObject config = null;
                for (int i = 0; i < 100; i++)
                {
                    Thread.Sleep(50);
                    try { config = JObject.Parse(File.ReadAllText(ConfigPath)); } catch (IOException) { continue; }
                    if ((string)config["reconstructor_type"] != null) break;
                }
                Assert.Equal(10, (int)config["plain"]["iteration"]);
                Assert.Equal("projection_by_ransac", (string)config["reconstructor_type"]);
                Assert.Equal("D:\\data\\H\\4-111.pcd", (string)config["data_path"]);
                Assert.Equal("D:\\data\\H\\4-111-seg.pcd", (string)config["roof_cloud_path"]);
                Assert.Equal("D:\\data\\H\\4-111-cam.pcd", (string)config["viewpoint_path"]);
                Assert.Equal(5, (int)config["keep"]);
            }
            finally
            {
                File.Delete(ConfigPath);
            }
        }

        [Fact]
        public void EmptyAndMalformedFramesDoNotStopLaterFrames()
        {
            using var socket = Connect();
            socket.Send(Encoding.UTF8.GetBytes("#CTM"));
            Thread.Sleep(100);
            socket.Send(Encoding.UTF8.GetBytes("{\"Cmd\":#CTM"));
            Thread.Sleep(100);
            socket.Send(Encoding.UTF8.GetBytes("{\"Cmd\":1}#CTM"));
            Assert.Equal("PostReconstructionRes", (string)ReadReply(socket)["method"]);
        }

        [Fact]
        public void CharacterSplitAcrossReadsArrivesWhole()
        {
            // The server prints each command it receives; the split falls inside the first character.
            const string head = "{\"Cmd\":1,\"name\":\"";
            byte[] frame = Encoding.UTF8.GetBytes(head + "焊缝\"}#CTM");
            var log = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(TextWriter.Synchronized(log));
            try
            {
                using var socket = Connect();
                socket.Send(frame, 0, head.Length + 1, SocketFlags.None);
                Thread.Sleep(100);
                socket.Send(frame, head.Length + 1, frame.Length - head.Length - 1, SocketFlags.None);
                ReadReply(socket);
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("焊缝", log.ToString());
        }
    }
}
