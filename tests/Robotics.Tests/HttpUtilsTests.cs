using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ZenlaRia.Tests
{
    public class HttpUtilsTests
    {
        /// <summary>Serves the local JSON-RPC address the code names and records each post.</summary>
        static async Task<List<(string path, JObject body)>> Receive(int count, System.Action calls)
        {
            using var listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:5060/");
            // Started before the calls run, so the first post has a listener to reach.
            listener.Start();
            var received = new List<(string, JObject)>();
            var serve = Task.Run(() =>
            {
                for (int i = 0; i < count; i++)
                {
                    var ctx = listener.GetContext();
                    using (var reader = new StreamReader(ctx.Request.InputStream))
                        received.Add((ctx.Request.Url.AbsolutePath, JObject.Parse(reader.ReadToEnd())));
                    // Closing each response before the next GetContext takes posts one at a time,
                    // in call order, which the index checks rely on.
                    ctx.Response.StatusCode = 200;
                    ctx.Response.Close();
                }
            });
            await Task.Run(calls);
            // A missing post fails after ten seconds instead of hanging the test.
            await serve.WaitAsync(System.TimeSpan.FromSeconds(10));
            return received;
        }

        [Fact]
        public async Task EachCallPostsItsMethodAndParams()
        {
            var got = await Receive(4, () =>
            {
                HttpUtils.ReplaySavePath(true, "C:\\model.ifc");
                HttpUtils.ReplaySavePath(false, "C:\\model.ifc");
                HttpUtils.ReplayMessage("done");
                HttpUtils.SendCloseMessage();
            });

            Assert.Equal("/fsNc", got[0].path);
            Assert.Equal("LoadIfcFile", (string)got[0].body["method"]);
            Assert.Equal(new JArray("C:\\model.ifc", 1), got[0].body["params"]);
            // With false the given path is dropped: the params become an empty string and 0.
            Assert.Equal(new JArray("", 0), got[1].body["params"]);

            Assert.Equal("/fsLog", got[2].path);
            Assert.Equal("LogoneMsg", (string)got[2].body["method"]);
            Assert.Equal(new JArray(0, "done", "CTM", 4), got[2].body["params"]);

            Assert.Equal("/fsNc", got[3].path);
            Assert.Equal("ClosePointCloudReconstruction", (string)got[3].body["method"]);
            // The close request carries no params member at all.
            Assert.Null(got[3].body["params"]);
            Assert.Equal("2.0", (string)got[3].body["jsonrpc"]);
        }
    }
}
