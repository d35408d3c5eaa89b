/*
 * Exercises the mobile gateway by passing GatewayHttpRequest objects to
 * MobileGatewayHost.ProcessHttp, and in one test by writing raw HTTP to a TcpGatewayServer on a
 * loopback port. Attach opens an in-process bridge connection whose background thread approves
 * pairing requests and echoes the forwarded path of store requests. Pairing runs register, which
 * needs the bridge secret header, then complete, which returns a device token used as the bearer
 * for store calls. The static constructor puts the secret in the environment before any test, and
 * Sign produces the HMAC signatures that attaching a bridge needs.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using MireVik;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MelsaFen.Tests
{
    /// <summary>Mobile gateway (MireVik): requests through MobileGatewayHost.ProcessHttp / a loopback socket, with an in-process bridge.</summary>
    public class MireVikTests
    {
        /// <summary>
        /// Key for every HMAC signature below and the value sent in X-Bridge-Secret.
        /// </summary>
        private const string Secret = "mirevik-test-secret";

        static MireVikTests()
        {
            // A static constructor runs before the first test, so the environment holds this value
            // before any gateway call.
            Environment.SetEnvironmentVariable("TRENDPOS_BRIDGE_SECRET", Secret);
        }

        private static string Sign(string payload)
        {
            // Lowercase hex of HMAC-SHA256 over the UTF-8 payload. BitConverter writes "AB-CD-…",
            // so the dashes are removed.
            using (var h = new HMACSHA256(Encoding.UTF8.GetBytes(Secret)))
                return BitConverter.ToString(h.ComputeHash(Encoding.UTF8.GetBytes(payload))).Replace("-", "").ToLowerInvariant();
        }

        /// <summary>Desktop side: approves every pair_request, answers a request with its forwarded path.</summary>
        private static EmbeddedBridgeConnection Attach(string storeId)
        {
            // The ISO time is built from the whole-second Unix time, so both values name the same
            // second; the signature covers "store|PC1|iso".
            long unix = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            string iso = DateTimeOffset.FromUnixTimeSeconds(unix).UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");
            // Attaching returns null when the signature does not match, as the last test shows,
            // hence the NotNull.
            var conn = MobileGatewayHost.AttachInProcessBridge(storeId, "PC1", iso, unix, Sign(storeId + "|PC1|" + iso), "Test Market");
            Assert.NotNull(conn);
            // Polls with a 200 ms timeout until the connection closes. As a background thread, it
            // cannot keep the test process alive.
            new Thread(() =>
            {
                string msg;
                while (conn.IsOpen)
                {
                    if (!conn.TryReceiveFromGateway(out msg, 200)) continue;
                    var m = JObject.Parse(msg);
                    // Replies carry the incoming requestId or id back. Pair requests are approved,
                    // and a store request gets status 200 with its path as the body, which
                    // StoreCall checks.
                    if ((string)m["type"] == "pair_request")
                        conn.SendFromDesktopAsync(new JObject { ["type"] = "pair_response", ["requestId"] = m["requestId"], ["approved"] = true }.ToString());
                    else if ((string)m["type"] == "request")
                        conn.SendFromDesktopAsync(new JObject { ["type"] = "response", ["id"] = m["id"], ["status"] = 200, ["body"] = new JObject { ["path"] = m["path"] } }.ToString());
                }
            }) { IsBackground = true }.Start();
            return conn;
        }

        private static GatewayHttpResponse Call(string method, string path, string ip, object body = null, string bearer = null, string secret = null)
        {
            // Header names match case-insensitively; the bearer and secret headers are added only
            // when given.
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (bearer != null) headers["Authorization"] = "Bearer " + bearer;
            if (secret != null) headers["X-Bridge-Secret"] = secret;
            return MobileGatewayHost.ProcessHttp(new GatewayHttpRequest
            {
                Method = method, Path = path, Query = "", RemoteIp = ip, Headers = headers,
                Body = body == null ? new JObject() : JObject.FromObject(body),
            });
        }

        private static JObject J(GatewayHttpResponse r) => JObject.FromObject(r.Body);

        /// <summary>pair/register (refused without the bridge secret) then pair/complete; returns the response.</summary>
        private static GatewayHttpResponse Pair(string store, string device, string ip)
        {
            // A fresh pair token for each pairing keeps pairings apart.
            var pairToken = Guid.NewGuid().ToString("N");
            // The same register call is refused with 403 without the secret header and accepted
            // with it; complete then names the device.
            Assert.Equal(403, Call("POST", "/api/v1/pair/register", ip, new { pairToken, storeId = store }).Status);
            Assert.Equal(200, Call("POST", "/api/v1/pair/register", ip, new { pairToken, storeId = store }, null, Secret).Status);
            return Call("POST", "/api/v1/pair/complete", ip, new { pairToken, storeId = store, deviceId = device, deviceName = "Tel " + device });
        }

        /// <summary>
        /// "S" plus 8 hex characters of a new Guid gives each test its own store id.
        /// </summary>
        private static string NewStore() => "S" + Guid.NewGuid().ToString("N").Substring(0, 8);

        [Fact]
        public void Health_AnswersOverLoopbackSocket_BadJsonIs400()
        {
            // Port 0 lets the system pick a free port, and the probe is stopped so the server can
            // bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var server = new TcpGatewayServer(port);
            server.Start();
            // ReadToEnd returns only once the server closes the connection after its response.
            Func<string, string> send = raw =>
            {
                using (var c = new TcpClient("127.0.0.1", port))
                {
                    var bytes = Encoding.UTF8.GetBytes(raw);
                    c.GetStream().Write(bytes, 0, bytes.Length);
                    return new StreamReader(c.GetStream()).ReadToEnd();
                }
            };
            // The finally stops the server even when an assertion fails.
            try
            {
                var health = send("GET /health HTTP/1.1\r\nHost: x\r\n\r\n");
                Assert.StartsWith("HTTP/1.1 200", health);
                // The JSON body starts after the first blank line (CRLF CRLF).
                var json = JObject.Parse(health.Substring(health.IndexOf("\r\n\r\n") + 4));
                Assert.True((bool)json["ok"]);
                Assert.Equal("/api/v1/pair/lan", (string)json["pairLanEndpoint"]);
                // Content-Length 5 covers "{nope", which is not valid JSON, so the gateway answers
                // 400.
                Assert.StartsWith("HTTP/1.1 400", send("POST /api/v1/pair/register HTTP/1.1\r\nContent-Length: 5\r\n\r\n{nope"));
            }
            finally { server.Stop(); }
        }

        [Fact]
        public void Pair_BridgeApproves_DevicePersisted_FourthRefused()
        {
            var store = NewStore();
            using (Attach(store))
            {
                var first = Pair(store, "d1", "10.0.2.1");
                Assert.Equal(200, first.Status);
                var token = (string)J(first)["deviceToken"];
                // The decoded token starts with "dev|d1|store|" and continues past it.
                Assert.StartsWith("dev|d1|" + store + "|", Encoding.UTF8.GetString(Convert.FromBase64String(token)));
                Assert.Equal(200, Call("GET", "/api/v1/stores/" + store + "/stok", "10.0.2.1", null, token).Status);
                var forged = Convert.ToBase64String(Encoding.UTF8.GetBytes("dev|d1|" + store));
                // The same prefix without the rest of the token is refused with 401.
                Assert.Equal(401, Call("GET", "/api/v1/stores/" + store + "/stok", "10.0.2.1", null, forged).Status);
                Assert.Equal(200, Pair(store, "d2", "10.0.2.1").Status);
                Assert.Equal(200, Pair(store, "d3", "10.0.2.1").Status);
                // After three devices are paired on the store, a fourth is refused with 403.
                Assert.Equal(403, Pair(store, "d4", "10.0.2.1").Status);
            }
            // Once the connection is disposed, a new GatewayState still finds d1, so the device
            // was written out.
            Assert.NotNull(new GatewayState().FindDevice(store, "d1")); // read back from the devices file
        }

        [Fact]
        public void Devices_ListAndRevoke_RevokedTokenRefused()
        {
            var store = NewStore();
            using (Attach(store))
            {
                var token = (string)J(Pair(store, "d1", "10.0.3.1"))["deviceToken"];
                var list = J(Call("GET", "/api/v1/stores/" + store + "/devices", "10.0.3.1"));
                Assert.Equal("d1", (string)list["devices"][0]["deviceId"]);
                var revoke = new { storeId = store, deviceId = "d1" };
                Assert.Equal(403, Call("POST", "/api/v1/pair/revoke", "10.0.3.1", revoke).Status);
                Assert.Equal(200, Call("POST", "/api/v1/pair/revoke", "127.0.0.1", revoke).Status);
                Assert.Empty(J(Call("GET", "/api/v1/stores/" + store + "/devices", "10.0.3.1"))["devices"]);
                // The revoked device's token is then refused with 401.
                Assert.Equal(401, Call("GET", "/api/v1/stores/" + store + "/stok", "10.0.3.1", null, token).Status);
            }
        }

        [Fact]
        public void StoreCall_ForwardedToBridge_503WithoutBridge()
        {
            var store = NewStore();
            string token;
            using (Attach(store))
            {
                token = (string)J(Pair(store, "d1", "10.0.4.1"))["deviceToken"];
                var r = Call("GET", "/api/v1/stores/" + store + "/stok", "10.0.4.1", null, token);
                Assert.Equal(200, r.Status);
                // The store path /api/v1/stores/{store}/stok reaches the bridge as /api/stok, as
                // the echoed body shows.
                Assert.Equal("/api/stok", (string)J(r)["path"]);
            }
            // After the bridge connection is disposed, the same call with a valid token gets 503.
            Assert.Equal(503, Call("GET", "/api/v1/stores/" + store + "/stok", "10.0.4.1", null, token).Status);
        }

        [Fact]
        public void PairComplete_SixthCallInAMinuteRateLimited()
        {
            // Five failed completes from one address each get 401; the sixth within the minute
            // gets 429.
            for (int i = 0; i < 5; i++)
                Assert.Equal(401, Call("POST", "/api/v1/pair/complete", "10.0.5.1", new { pairToken = "none" }).Status);
            Assert.Equal(429, Call("POST", "/api/v1/pair/complete", "10.0.5.1", new { pairToken = "none" }).Status);
        }

        [Fact]
        public void AttachBridge_UnsignedOrWrongSecretRefused_LegacySignatureAccepted()
        {
            var store = NewStore();
            var iso = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");
            // An empty signature is refused, and so is a signature over PC2 while attaching as
            // PC1.
            Assert.Null(MobileGatewayHost.AttachInProcessBridge(store, "PC1", iso, 0, ""));
            Assert.Null(MobileGatewayHost.AttachInProcessBridge(store, "PC1", iso, 0, Sign(store + "|PC2|" + iso)));
            // The payload order store + iso + PC1, with a Unix time of 0, is accepted.
            using (var conn = MobileGatewayHost.AttachInProcessBridge(store, "PC1", iso, 0, Sign(store + iso + "PC1")))
                Assert.NotNull(conn);
        }
    }
}
