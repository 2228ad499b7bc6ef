/*
 * Tests SignRequestService, the certificate depot update and WebSocketHelper against servers on
 * localhost. The default settings point at one on port 1988, and Answer starts a single-reply
 * listener on 19881 for response shapes that server does not give. Port 1 serves as an address
 * where nothing listens, to drive the failure paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RemoteSignClient.Helper;
using RemoteSignClient.Properties;
using Xunit;

namespace RemoteSignClient.Tests
{
    public class ServerTests
    {
        /// <summary>
        /// Settings.Default is shared by the whole process, so the old value is restored in finally
        /// even when the action throws.
        /// </summary>
        private static async Task<T> WithSetting<T>(string name, string value, Func<Task<T>> action)
        {
            object before = Settings.Default[name];
            Settings.Default[name] = value;
            try
            {
                return await action();
            }
            finally
            {
                Settings.Default[name] = before;
            }
        }

        /// <summary>A one-answer HTTP server on localhost for the shapes the stand-in does not answer.</summary>
        internal static HttpListener Answer(int status, string body, List<string> seen)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:19881/");
            listener.Start();
            // Handles exactly one request; a second request to this listener gets no reply from
            // this task. The caller stops the listener by disposing it.
            Task.Run(async () =>
            {
                var context = await listener.GetContextAsync();
                seen.Add(context.Request.Url.PathAndQuery);
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            });
            return listener;
        }

        [Fact]
        public async Task GetPendingRequests_ReadsTheServersArrayForTheVkn()
        {
            // No setting is changed, so this reads the server at the configured endpoint, which is
            // expected to hold one request, 201, for this VKN.
            var requests = await new SignRequestService().GetPendingRequestsAsync("9876543210");

            var request = Assert.Single(requests);
            Assert.Equal("201", request.kayit_id);
            Assert.Equal("9876543210", request.VknTckn);
            Assert.Contains("<No>B-201</No>", request.musteri_sign_xml);
        }

        [Fact]
        public async Task GetPendingRequests_DataObjectFailureStatusAndBlankVkn()
        {
            var seen = new List<string>();
            using (Answer(200, "{\"data\": [{\"kayit_id\": \"7\", \"musteri_sign_xml\": \"<a/>\"}]}", seen))
            {
                // The body wraps the array in a data object, which the service is expected to
                // unwrap.
                var wrapped = await WithSetting("SignApiEndpoint", "http://localhost:19881", () => new SignRequestService().GetPendingRequestsAsync("111"));
                Assert.Equal("7", Assert.Single(wrapped).kayit_id);
                Assert.Equal("/signrequest?vkntckn=111", Assert.Single(seen));
            }
            using (Answer(500, "[{\"kayit_id\": \"8\"}]", seen))
            {
                Assert.Empty(await WithSetting("SignApiEndpoint", "http://localhost:19881", () => new SignRequestService().GetPendingRequestsAsync("222")));
                Assert.Empty(await WithSetting("SignApiEndpoint", "http://localhost:19881", () => new SignRequestService().GetPendingRequestsAsync(" ")));
                // seen already held the first block's path, so a count of 2 means the 500 call was
                // the only new request: the blank VKN returned empty without asking the server.
                Assert.Equal(2, seen.Count);
            }
        }

        [Fact]
        public async Task UpdateSertifikaDeposu_DownloadsTheDepotOrReportsTheError()
        {
            // Task.FromResult wraps the synchronous UpdateSertifikaDeposu so that it fits
            // WithSetting's async action.
            var updated = await WithSetting("SertifikaDeposuUrl", "http://localhost:1988/SertifikaDeposu.svt", () => Task.FromResult(DependencyHelper.UpdateSertifikaDeposu()));
            Assert.Equal(DependencyStatus.Installed, updated.Status);
            Assert.StartsWith("SVT güncellendi (", updated.Message);
            string depot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".sertifikadeposu", "SertifikaDeposu.svt");
            Assert.Equal(File.ReadAllBytes(Path.Combine(Stand.Root, "stubs", "server", "SertifikaDeposu.svt")), File.ReadAllBytes(depot));

            var down = await WithSetting("SertifikaDeposuUrl", "http://localhost:1/SertifikaDeposu.svt", () => Task.FromResult(DependencyHelper.UpdateSertifikaDeposu()));
            Assert.Equal(DependencyStatus.Error, down.Status);
            Assert.StartsWith("Sertifika deposu güncellenirken hata oluştu: ", down.Message);
            Assert.NotNull(down.Exception);
            // The file still equals the first download, so a failed download leaves the existing
            // depot in place.
            Assert.Equal(File.ReadAllBytes(Path.Combine(Stand.Root, "stubs", "server", "SertifikaDeposu.svt")), File.ReadAllBytes(depot));
        }

        [Fact]
        public async Task WebSocketHelper_SendsTheSerialAndForgetsItOnDisconnect()
        {
            // Uses a fresh serial each run, so the log search below cannot match a line from an
            // earlier run.
            string serial = "SERI" + Guid.NewGuid().ToString("N");
            var helper = new WebSocketHelper("ws://localhost:1988/ws");
            await helper.ConnectAsync(serial);
            Assert.True(helper.IsConnected(serial));

            string log = "";
            // Polls server.log up to 25 times, sleeping 200 ms after each read, about 5 s in all.
            // FileShare.ReadWrite lets the test open the file while the server still writes to it.
            for (int i = 0; i < 25 && !log.Contains(serial); i++, Thread.Sleep(200))
                using (var reader = new StreamReader(new FileStream(Path.Combine(Stand.Run, "server.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    log = reader.ReadToEnd();
            Assert.Contains("websocket token serial: " + serial, log);

            helper.Disconnect(serial);
            Assert.False(helper.IsConnected(serial));

            var unreachable = new WebSocketHelper("ws://localhost:1/ws");
            // A failed connect throws and leaves no entry for the serial.
            await Assert.ThrowsAnyAsync<Exception>(() => unreachable.ConnectAsync(serial));
            Assert.False(unreachable.IsConnected(serial));
        }
    }
}
