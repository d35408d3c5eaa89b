/*
 * Turns a gateway request message into a call on BridgeApiHandlers and wraps the outcome as a
 * response message carrying the same id. Header and query objects become case-insensitive string
 * dictionaries. The body is passed twice, as a JObject when it is one and as the raw token, so
 * array bodies still reach the handlers. Any exception becomes a 500 whose error text is the
 * exception message.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using MelsaFen.Business;

namespace MelsaFen.MobileBridge
{
    /// <summary>
    /// Gateway'in "request" mesajını ({id, method, path, headers, query, body}) BridgeApiHandlers'a verir ve
    /// gateway'e dönecek "response" mesajını ({type, id, status, body}) kurar. Oturumlar tüm istekler için ortaktır.
    /// </summary>
    internal static class BridgeRequestRouter
    {
        /// <summary>
        /// One instance serves all requests; the session table itself is static inside
        /// BridgeAuthService.
        /// </summary>
        private static readonly BridgeAuthService Auth = new BridgeAuthService();

        public static JObject Handle(JObject msg, BridgeStoreContext store)
        {
            var headers = ToDictionary(msg["headers"]);
            var query = ToDictionary(msg["query"]);
            var body = msg["body"];
            string authHeader;
            headers.TryGetValue("Authorization", out authHeader);
            BridgeHttpResult result;
            try
            {
                result = new BridgeApiHandlers(store, Auth).Dispatch((string)msg["method"], (string)msg["path"],
                    body as JObject, headers, query, authHeader, body);
            }
            catch (Exception ex)
            {
                Logger.Error("BridgeRequestRouter", ex.Message);
                result = BridgeHttpResult.Text(500, ex.Message);
            }
            return new JObject
            {
                ["type"] = "response",
                ["id"] = msg["id"],
                ["status"] = result.Status,
                ["body"] = result.Body == null ? JValue.CreateNull() : JToken.FromObject(result.Body)
            };
        }

        private static Dictionary<string, string> ToDictionary(JToken token)
        {
            var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var o = token as JObject;
            if (o == null) return d;
            foreach (var p in o.Properties())
                d[p.Name] = p.Value.Type == JTokenType.Null ? null : p.Value.ToString();
            return d;
        }
    }
}
