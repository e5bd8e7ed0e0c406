/*
 * Sends signed private requests that place, look up and cancel an order. Each public method builds
 * a path, plus a JSON body for POST, and passes them to send. send takes a new nonce, signs the
 * nonce followed by the body, or by the path for GET, with HMAC-SHA256, and adds key, nonce and
 * signature headers. It then logs the request and the raw reply to the API log and deserializes
 * the reply.
 */
using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace BitBankAPI
{
    /// <summary>
    /// Private API(署名付き)
    /// </summary>
    public class TradeApi
    {
        static readonly HttpClient client = new HttpClient();
        /// <summary>
        /// Static, so the nonce keeps rising across all TradeApi instances in the process.
        /// </summary>
        static long lastNonce = 0;

        public ApiSettings settings = new ApiSettings();

        string apiKey;
        string apiSecret;

        public TradeApi(string apiKey, string apiSecret)
        {
            this.apiKey = apiKey;
            this.apiSecret = apiSecret;
        }

        /// <summary>
        /// 発注
        /// </summary>
        public Task<Response<Order>> PostOrder(OrderReq req)
        {
            return send<Order>(HttpMethod.Post, "/v1/user/spot/order", JsonConvert.SerializeObject(req));
        }

        /// <summary>
        /// 注文情報取得
        /// </summary>
        public Task<Response<Order>> GetOrderInfo(string pair, long orderId)
        {
            // The signed path includes this query string, so it must match the raw URL the server
            // sees character for character.
            return send<Order>(HttpMethod.Get, "/v1/user/spot/order?pair=" + pair + "&order_id=" + orderId, null);
        }

        /// <summary>
        /// 注文取消
        /// </summary>
        public Task<Response<Order>> PostCancelOrder(CancelOrderReq req)
        {
            return send<Order>(HttpMethod.Post, "/v1/user/spot/cancel_order", JsonConvert.SerializeObject(req));
        }

        /// <summary>
        /// 署名付きリクエスト送信(GET はパス、POST は本文に署名)
        /// </summary>
        async Task<Response<T>> send<T>(HttpMethod method, string path, string body)
        {
            //ナンスは必ず増加させる
            lastNonce = Math.Max(lastNonce + 1, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            // Max uses the current Unix milliseconds unless that does not exceed the last nonce.
            // For example, last 1700 and now 1700 gives 1701, which keeps the nonce rising within
            // one millisecond or after a clock step back.
            string nonce = lastNonce.ToString();

            // The signed string is the exact JSON text sent, or the path with its query, so the
            // server can recompute it from what it receives. The hex is lowercased.
            string sign = Convert.ToHexString(HMACSHA256.HashData(Encoding.UTF8.GetBytes(apiSecret), Encoding.UTF8.GetBytes(nonce + (body ?? path)))).ToLower();

            var req = new HttpRequestMessage(method, settings.privateUrl + path);
            req.Headers.Add("ACCESS-KEY", apiKey);
            req.Headers.Add("ACCESS-NONCE", nonce);
            req.Headers.Add("ACCESS-SIGNATURE", sign);
            if (body != null)
            {
                req.Content = new StringContent(body, Encoding.UTF8, "application/json");
            }

            // The request is logged before sending and the reply after, so a send that throws
            // leaves only the request line.
            AltObject.txtFileOut(settings.apiLogPath, DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + " " + method + " " + path + " " + body);
            // Error HTTP statuses do not throw here. The body is deserialized either way, so
            // callers check Success or ErrorCode, and a body that is not JSON throws.
            var res = await client.SendAsync(req);
            string json = await res.Content.ReadAsStringAsync();
            AltObject.txtFileOut(settings.apiLogPath, json);

            return JsonConvert.DeserializeObject<Response<T>>(json);
        }
    }
}
