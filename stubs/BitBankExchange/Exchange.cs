// bitbank REST API のスタンドイン(代替)。本物の取引所ではありません。
// 市場価格1つと注文をメモリに持ち、BitBankAPI が呼ぶ ticker / 発注 / 注文照会 / 取消 に答える。
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BitBankExchange
{
    public class ExchangeOrder
    {
        public long order_id;
        public string pair;
        public string side;
        public string type;
        public string start_amount;
        public string remaining_amount;
        public string executed_amount;
        public string price;
        public string average_price;
        public long ordered_at;
        public string status;
    }

    public class Exchange
    {
        public List<ExchangeOrder> Orders = new List<ExchangeOrder>();
        //メンテ中: 新規注文・取消は 70004
        public bool Suspended;
        public decimal Price { get; private set; }

        readonly HttpListener listener = new HttpListener();
        readonly string apiKey;
        readonly string apiSecret;

        public Exchange(int port, string apiKey, string apiSecret, decimal price)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            this.apiKey = apiKey;
            this.apiSecret = apiSecret;
            Price = price;
        }

        public void Start()
        {
            listener.Start();
            Task.Run(serve);
        }

        public void Stop()
        {
            listener.Close();
        }

        /// <summary>
        /// 市場価格変更(届いた注文は約定)
        /// </summary>
        public void SetPrice(decimal price)
        {
            lock (Orders)
            {
                Price = price;
                foreach (var order in Orders.Where(o => o.status == "UNFILLED"))
                {
                    fillIfReached(order);
                }
            }
        }

        /// <summary>
        /// 発注(指値のみ)
        /// </summary>
        public object PlaceOrder(string pair, string side, string type, string amount, string price)
        {
            lock (Orders)
            {
                if (Suspended) return error(70004);
                // The pair and the per-pair amount limits are not checked, while bitbank rejects
                // an unknown pair with 40017 and enforces the limits.
                if (!decimal.TryParse(amount, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal amountDec) || amountDec <= 0) return error(40001);
                if (!decimal.TryParse(price, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal priceDec) || priceDec <= 0) return error(40020);
                if (side != "buy" && side != "sell") return error(40021);
                if (type != "limit") return error(40024);

                var order = new ExchangeOrder
                {
                    order_id = Orders.Count + 1,
                    pair = pair,
                    side = side,
                    type = type,
                    start_amount = amount,
                    remaining_amount = amount,
                    executed_amount = "0",
                    price = price,
                    average_price = "0",
                    ordered_at = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                    status = "UNFILLED",
                };
                Orders.Add(order);
                log("placed", order);
                fillIfReached(order);
                return success(order);
            }
        }

        void fillIfReached(ExchangeOrder order)
        {
            decimal price = decimal.Parse(order.price, CultureInfo.InvariantCulture);
            // An order fills completely once the price reaches it. bitbank matches against an
            // order book and can fill partly, so PARTIALLY_FILLED never appears here.
            if (order.side == "buy" ? Price <= price : Price >= price)
            {
                order.remaining_amount = "0";
                order.executed_amount = order.start_amount;
                order.average_price = order.price;
                order.status = "FULLY_FILLED";
                log("filled", order);
            }
        }

        object cancelOrder(long id)
        {
            if (Suspended) return error(70004);
            var order = Orders.FirstOrDefault(o => o.order_id == id);
            if (order == null) return error(50009);
            if (order.status != "UNFILLED") return error(50010);
            order.status = "CANCELED_UNFILLED";
            log("canceled", order);
            return success(order);
        }

        async Task serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = await listener.GetContextAsync();
                }
                catch
                {
                    return;
                }

                string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                string json;
                //応答の直列化まで注文を固定(価格変更による約定と競合させない)
                lock (Orders)
                {
                    try
                    {
                        json = JsonConvert.SerializeObject(route(ctx.Request, body));
                    }
                    catch (Exception)
                    {
                        json = JsonConvert.SerializeObject(error(10002));
                    }
                }

                byte[] bytes = Encoding.UTF8.GetBytes(json);
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        object route(HttpListenerRequest req, string body)
        {
            string path = req.Url.AbsolutePath;
            if (req.HttpMethod == "GET" && path.EndsWith("/ticker"))
            {
                string price = Price.ToString(CultureInfo.InvariantCulture);
                // All three prices are the same value here. bitbank's ticker gives separate best
                // sell and buy prices.
                return success(new { sell = price, buy = price, last = price, timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() });
            }

            //署名確認(GET はパス+クエリ、POST は本文)
            string signed = req.Headers["ACCESS-NONCE"] + (req.HttpMethod == "GET" ? req.RawUrl : body);
            string sign = Convert.ToHexString(HMACSHA256.HashData(Encoding.UTF8.GetBytes(apiSecret), Encoding.UTF8.GetBytes(signed))).ToLower();
            // The nonce is signed but never checked for increase, while bitbank rejects a nonce
            // that is not above the last one.
            if (req.Headers["ACCESS-KEY"] != apiKey || req.Headers["ACCESS-SIGNATURE"] != sign) return error(20001);

            switch (req.HttpMethod + " " + path)
            {
                case "POST /v1/user/spot/order":
                    var p = JObject.Parse(body);
                    return PlaceOrder((string)p["pair"], (string)p["side"], (string)p["type"], (string)p["amount"], (string)p["price"]);
                case "GET /v1/user/spot/order":
                    // Looks up by order_id alone and ignores pair, which bitbank requires.
                    var order = Orders.FirstOrDefault(o => o.order_id.ToString() == req.QueryString["order_id"]);
                    return order == null ? error(50009) : success(order);
                case "POST /v1/user/spot/cancel_order":
                    return cancelOrder((long)JObject.Parse(body)["order_id"]);
                default:
                    return error(10000);
            }
        }

        static object success(object data) => new { success = 1, data };

        static object error(int code) => new { success = 0, data = new { code } };

        static void log(string what, ExchangeOrder order)
        {
            Console.WriteLine(what + " " + order.order_id + " " + order.side + " " + order.start_amount + " @ " + order.price);
        }
    }
}
