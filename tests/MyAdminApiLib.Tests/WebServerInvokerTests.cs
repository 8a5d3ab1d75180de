/*
 * Exercises WebServerInvoker end to end against a TestServer. Each test queues canned JSON
 * replies, makes calls, then asserts on both the decoded results and the raw requests the server
 * recorded. xUnit creates one instance per test, so each test gets a fresh server and invoker
 * through the constructor and is torn down through Dispose. Queued replies and recorded requests
 * are never shared between tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using MyAdminApiLib.FastJSON;
using MyAdminApiLib.Seldavio.MyAdmin.MyAdminApi.ObjectModel;
using Seldavio.Web.Gms.ObjectModel.Api;
using Xunit;

namespace MyAdminApiLib.Tests {
    public sealed class WebServerInvokerTests : IDisposable
    {
        private readonly TestServer server = new TestServer();
        private readonly WebServerInvoker invoker;

        public WebServerInvokerTests()
        {
            this.invoker = new WebServerInvoker(null) { Url = server.Url };
        }

        public void Dispose()
        {
            server.Dispose();
        }

        [Fact]
        public void TypedResultsBecomeTheObjectModel()
        {
            // The reply nests ticket, audits, events, attachments and thumbnails, so one call
            // checks conversion at every level of the model. createdAt stays a string because the
            // token reader turns date parsing off.
            server.Reply("{\"result\":{\"ticket\":{\"id\":7,\"subject\":\"Printer\",\"status\":\"open\",\"createdAt\":\"2026-01-02T03:04:05Z\"}," +
                "\"audits\":[{\"id\":1,\"ticketId\":\"7\",\"events\":[{\"id\":2,\"type\":\"Comment\",\"body\":\"hi\"," +
                "\"attachments\":[{\"id\":3,\"fileName\":\"a.png\",\"contentType\":\"image/png\",\"size\":10," +
                "\"thumbnails\":[{\"id\":4,\"fileName\":\"a_t.png\",\"size\":2}]}]}]}]}}");
            var details = (ApiTicketDetails)invoker.Invoke("GetTicket", typeof(ApiTicketDetails), new { id = 7 });

            Assert.Equal(7d, details.Ticket.Id);
            Assert.Equal("Printer", details.Ticket.Subject);
            Assert.Equal("2026-01-02T03:04:05Z", details.Ticket.CreatedAt);
            var ev = Assert.Single(Assert.Single(details.Audits).Events);
            Assert.Equal("hi", ev.Body);
            var attachment = Assert.Single(ev.Attachments);
            Assert.Equal(("a.png", "image/png", 10), (attachment.FileName, attachment.ContentType, attachment.Size));
            Assert.Equal("a_t.png", Assert.Single(attachment.Thumbnails).FileName);

            var userId = Guid.NewGuid();
            // The keys arrive as Name and USERID in mixed case. The asserts expect them to match
            // the properties regardless of case, and expect a Guid and a DateTime parsed from
            // strings.
            server.Reply("{\"result\":{\"Name\":\"ann\",\"USERID\":\"" + userId + "\",\"lastLogonDate\":\"2026-05-06T07:08:09\"," +
                "\"accounts\":[{\"name\":\"main\"}],\"roles\":[{\"name\":\"admin\"}]}}");
            var user = (ApiUser)invoker.Invoke("GetUser", typeof(ApiUser), null);

            Assert.Equal(("ann", userId), (user.Name, user.UserId));
            Assert.Equal(new DateTime(2026, 5, 6, 7, 8, 9), user.LastLogonDate);
            Assert.Equal("main", Assert.Single(user.Accounts).Name);
            Assert.Equal("admin", Assert.Single(user.Roles).Name);
        }

        [Fact]
        public void RequestsAreJsonRpcEnvelopesAndRawTokensComeBack()
        {
            // Four replies are queued because four calls follow.
            for (var i = 0; i < 4; i++)
            {
                server.Reply("{\"result\":{\"list\":[1,2.5,true,null,\"x\"]}}");
            }
            var result = (Dictionary<string, object>)invoker.Invoke("M", 1, "a");
            invoker.Invoke("M", new Dictionary<string, object> { ["TicketId"] = 7 });
            invoker.Invoke("M");
            invoker.Invoke("M", new ApiTicket { Subject = "s" });

            // The expected bodies show the envelope. The id is always 0 and loose arguments become
            // a params array. A single dictionary becomes a params object with its keys unchanged,
            // and no arguments give an empty object. A single model object goes into an array with
            // camel-cased names and its null properties left out.
            Assert.Equal("{\"id\":0,\"method\":\"M\",\"params\":[1,\"a\"]}", server.Requests[0].Body);
            Assert.Equal("{\"id\":0,\"method\":\"M\",\"params\":{\"TicketId\":7}}", server.Requests[1].Body);
            Assert.Equal("{\"id\":0,\"method\":\"M\",\"params\":{}}", server.Requests[2].Body);
            Assert.Equal("{\"id\":0,\"method\":\"M\",\"params\":[{\"subject\":\"s\"}]}", server.Requests[3].Body);
            // Raw tokens keep their JSON kinds: integers come back as long, so 1 is 1L rather than
            // int, and fractions come back as double.
            Assert.Equal(new List<object> { 1L, 2.5, true, null, "x" }, result["list"]);
        }

        [Fact]
        public void ServiceErrorsBecomeExceptions()
        {
            // An error named after a known exception type is rethrown as that type. For
            // SessionExpiredException, the remote details stay in an inner
            // WebServerInvokerJSONException whose message is prefixed with the type name and whose
            // StackTrace is the remote one.
            server.Reply("{\"error\":{\"name\":\"SessionExpiredException\",\"message\":\"gone\",\"stackTrace\":\"at Remote()\"}}");
            var expired = Assert.Throws<SessionExpiredException>(() => invoker.Invoke("M"));
            var inner = Assert.IsType<WebServerInvokerJSONException>(expired.InnerException);
            Assert.Equal("WebServerInvoker exception in a call to 'M': 'gone'", expired.Message);
            Assert.Equal("SessionExpiredException: WebServerInvoker exception in a call to 'M': 'gone'", inner.Message);
            Assert.Equal("at Remote()", inner.StackTrace);

            server.Reply("{\"error\":{\"name\":\"MissingMethodException\",\"message\":\"no\"}}");
            Assert.Throws<MissingMethodException>(() => invoker.Invoke("M"));

            server.Reply("{\"error\":{\"name\":\"OddException\",\"message\":\"odd\"}}");
            // An error name with no matching type falls back to WebServerInvokerJSONException.
            Assert.Throws<WebServerInvokerJSONException>(() => invoker.Invoke("M"));

            // An errors array with one entry is mapped the same way. Next, errors set to null
            // alongside a result is expected not to count as a failure.
            server.Reply("{\"errors\":[{\"name\":\"ArgumentException\",\"message\":\"bad\"}]}");
            Assert.Throws<ArgumentException>(() => invoker.Invoke("M"));

            server.Reply("{\"result\":\"ok\",\"errors\":null}");
            Assert.Equal("ok", invoker.Invoke("M", typeof(string), null));

            server.Reply("{\"error\":{\"code\":5}}");
            // An error object with no name is expected to give a plain Exception. Assert.Throws
            // demands the exact type, so a subclass would fail this check.
            Assert.Throws<Exception>(() => invoker.Invoke("M"));
        }

        [Fact]
        public void CookiesAndCredentialsGoWithTheCalls()
        {
            // The first reply sets a cookie, and the second request is expected to send it back.
            // Credentials are expected on the very first request as Basic auth, even though the
            // server never answers with a 401.
            server.Reply("{\"result\":1}", 200, "Set-Cookie", "sid=abc; Path=/");
            server.Reply("{\"result\":2}");
            invoker.Credentials = new NetworkCredential("u", "p", "corp");
            invoker.Invoke("Login");
            invoker.Invoke("M");

            Assert.Equal("sid=abc", server.Requests[1].Headers["Cookie"]);
            var authorization = server.Requests[0].Headers["Authorization"];
            Assert.StartsWith("Basic ", authorization);
            Assert.Equal(@"corp\u:p", Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6))));
        }

        [Fact]
        public void RedirectsCompressionAndFailedReplies()
        {
            // After the 302, the same body is expected to be posted again to the Location path,
            // rather than being dropped.
            server.Reply("", 302, "Location", server.Url + "moved");
            server.Reply("{\"result\":\"there\"}");
            Assert.Equal("there", invoker.Invoke("M", typeof(string), null));
            Assert.Equal("/api/moved", server.Requests[1].Path);
            Assert.Equal(server.Requests[0].Body, server.Requests[1].Body);

            var gzipped = new MemoryStream();
            using (var gzip = new GZipStream(gzipped, CompressionMode.Compress))
            {
                gzip.Write(Encoding.UTF8.GetBytes("{\"result\":\"unzipped\"}"));
            }
            // The gzip reply is marked only by its Content-Encoding header, and the result is
            // expected to come back decompressed.
            server.Reply(gzipped.ToArray(), 200, "Content-Encoding", "gzip");
            Assert.Equal("unzipped", invoker.Invoke("M", typeof(string), null));

            server.Reply("server broke", 500);
            // A 500 status becomes a WebException whose message carries the reply body.
            Assert.Contains("server broke", Assert.Throws<WebException>(() => invoker.Invoke("M")).Message);

            // An empty 200 body is a WebException, while truncated JSON surfaces as a
            // JSONException from the token reader.
            server.Reply("");
            Assert.StartsWith("Unrecognizable response", Assert.Throws<WebException>(() => invoker.Invoke("M")).Message);

            server.Reply("{\"result\":");
            Assert.Throws<JSONException>(() => invoker.Invoke("M"));
        }

        [Fact]
        public void UploadPostsTheFileAsMultipart()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            File.WriteAllText(file, "file body");
            try
            {
                server.Reply("{\"result\":{\"fileName\":\"x\"}}");
                // The expected form holds the JSON-RPC envelope in a part named JSON-RPC, and the
                // file in a part named file0 with its file name and content type.
                var reply = invoker.HttpUploadFile(server.Url, file, "text/plain", "AddAttachment", new { ticketId = 7 });

                Assert.True(((Dictionary<string, object>)reply).ContainsKey("result"));
                Assert.StartsWith("multipart/form-data; boundary=", server.Requests[0].Headers["Content-Type"]);
                var body = server.Requests[0].Body;
                Assert.Contains("name=\"JSON-RPC\"\r\n\r\n{\"id\":0,\"method\":\"AddAttachment\",\"params\":{\"ticketId\":7}}", body);
                Assert.Contains("name=\"file0\"; filename=\"" + Path.GetFileName(file) + "\"\r\nContent-Type: text/plain\r\n\r\nfile body\r\n--", body);

                server.Reply("{\"error\":{\"name\":\"ArgumentException\",\"message\":\"no ticket\"}}");
                // Service errors on an upload map to exceptions as they do for Invoke, and a null
                // parameter object is accepted.
                Assert.Throws<ArgumentException>(() => invoker.HttpUploadFile(server.Url, file, "text/plain", "AddAttachment", null));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ConversionRules()
        {
            server.Reply("{\"result\":\"abc\"}");
            // A string result asked for as int is expected to surface as InvalidCastException.
            Assert.Throws<InvalidCastException>(() => invoker.Invoke("M", typeof(int), null));

            server.Reply("{\"status\":\"ok\"}");
            // A reply with neither result nor error, asked for with a null type, is expected back
            // whole as a token dictionary.
            var whole = (Dictionary<string, object>)invoker.Invoke("M", null, null);
            Assert.Equal("ok", whole["status"]);
        }
    }
}
