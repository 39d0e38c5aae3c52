/*
 * Runs the built server executables as child processes and checks their HTTP answers.
 * ServerProcess polls until the server answers, reads XML replies as text or as DataContract
 * lists, and closes standard input to stop the process. Each test starts a fresh process, so
 * stored rows start empty. The two test classes use different ports, so they don't collide if run
 * side by side.
 */
using DynamicIPInterface;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace DynamicIP.Tests
{
    /// <summary>
    /// Starts a server exe from the test output folder as users run it; closing its input ends it.
    /// </summary>
    class ServerProcess : IDisposable
    {
        private readonly Process _Process;
        private readonly string _BaseUrl;

        public ServerProcess(string exe, int port)
        {
            _BaseUrl = "http://127.0.0.1:" + port + "/";
            _Process = Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe)) { UseShellExecute = false, RedirectStandardInput = true });
            // Retries about 100 times at 200 ms; once i reaches 100 the filter fails and the
            // WebException reaches the test.
            for (int i = 0; ; i++)
            {
                try { Get(""); return; }
                catch (WebException) when (i < 100) { Thread.Sleep(200); }
            }
        }

        public string Get(string path)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
                return client.DownloadString(_BaseUrl + path);
        }

        public string GetText(string path)
        {
            // Replies are single XML elements, and Value gives their joined text.
            return XElement.Parse(Get(path)).Value;
        }

        public List<ClientIpModel> Query(string query)
        {
            // The Query reply is a serialized List<ClientIpModel> that DataContractSerializer
            // reads back.
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(Get("Query?" + query))))
                return (List<ClientIpModel>)new DataContractSerializer(typeof(List<ClientIpModel>)).ReadObject(stream);
        }

        public void Dispose()
        {
            // Waiting for exit frees port 8003, which both DynamicIPServerTests tests bind one
            // after another.
            _Process.StandardInput.Close();
            _Process.WaitForExit(10000);
        }
    }

    public class DynamicIPServerTests
    {
        [Fact]
        public void HelpAndQueryAnswer()
        {
            using (var server = new ServerProcess("DynamicIPServer.exe", 8003))
            {
                Assert.StartsWith("格式:/Query?clientNo={clientNo}&top={top}", server.GetText(""));
                // A fresh process has stored no registrations yet.
                Assert.Empty(server.Query("top=5"));
            }
        }

        [Fact]
        public void RegIpRecordsEachClientOnceWithCallerIp()
        {
            using (var server = new ServerProcess("DynamicIPServer.exe", 8003))
            {
                // Each RegIp reply ends with "-->" and the caller's address as the server saw it.
                Assert.EndsWith("-->127.0.0.1", server.GetText("RegIp/first"));
                Assert.EndsWith("-->127.0.0.1", server.GetText("RegIp/second"));
                DateTime firstUpdate = server.Query("clientNo=first")[0].UpdateTime;
                // Registers "first" again to check it updates rather than adds a row.
                Assert.EndsWith("-->127.0.0.1", server.GetText("RegIp/first"));

                var rows = server.Query("");
                // Still two rows, in first-registration order, so rows[0] is "first".
                Assert.Equal(new[] { "first", "second" }, rows.Select(m => m.ClientNo));
                Assert.All(rows, m => Assert.Equal("127.0.0.1", m.IP));
                // The repeat registration moved the update time forward.
                Assert.True(rows[0].UpdateTime > firstUpdate);
            }
        }
    }
    public class DynamicIPServerWithMathTests
    {
        [Fact]
        public void ServesRegIpQueryHelpAndAdd()
        {
            using (var server = new ServerProcess("DynamicIP.Server.exe", 8001))
            {
                Assert.EndsWith("-->127.0.0.1", server.GetText("RegIp/x"));
                Assert.EndsWith("-->127.0.0.1", server.GetText("RegIp/y"));
                Assert.EndsWith("-->127.0.0.1", server.GetText("RegIp/x"));

                // The repeat registration of x leaves a single row.
                Assert.Equal("127.0.0.1", Assert.Single(server.Query("clientNo=x")).IP);
                Assert.StartsWith("格式:/Query?clientNo={clientNo}", server.GetText(""));
                // The second executable also serves Math/Add and returns the sum as text.
                Assert.Equal("42", server.GetText("Math/Add?a=2&b=40"));
            }
        }
    }
}
