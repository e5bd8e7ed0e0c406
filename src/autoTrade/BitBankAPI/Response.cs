/*
 * Shapes for the exchange's JSON envelope, where success is 1 or 0 and data holds either a payload
 * or an error code. The file also holds the request bodies the private API serializes and string
 * constants for side, type and status.
 */
using System.Globalization;
using Newtonsoft.Json;

namespace BitBankAPI
{
    /// <summary>
    /// API応答 {"success":1,"data":{...}}
    /// </summary>
    public class Response<T>
    {
        /// <summary>
        /// Newtonsoft matches JSON names case-insensitively by default, so "success" and "data"
        /// bind without attributes.
        /// </summary>
        public int Success { get; set; }
        public T Data { get; set; }
    }

    /// <summary>
    /// 応答データ共通(エラーコード)
    /// </summary>
    public class ResponseData
    {
        /// <summary>
        /// Only error replies carry code. On success it is absent and ErrorCode stays 0.
        /// </summary>
        [JsonProperty("code")]
        public int ErrorCode { get; set; }
    }

    /// <summary>
    /// ティッカー
    /// </summary>
    public class Ticker : ResponseData
    {
        public string Sell { get; set; }
        public string Buy { get; set; }
        public string Last { get; set; }

        /// <summary>
        /// Each read parses again. It throws when the string is null or not a number, as after an
        /// error reply.
        /// </summary>
        public decimal SellDec => decimal.Parse(Sell, CultureInfo.InvariantCulture);
        public decimal BuyDec => decimal.Parse(Buy, CultureInfo.InvariantCulture);
        public decimal LastDec => decimal.Parse(Last, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// 注文情報(発注・注文照会・取消 共通)
    /// </summary>
    public class Order : ResponseData
    {
        /// <summary>
        /// Case-insensitive matching binds order_id and remaining_amount to these names.
        /// </summary>
        public long Order_id { get; set; }
        public string Remaining_amount { get; set; }
        public string Status { get; set; }

        public decimal DecRemaining_amount => decimal.Parse(Remaining_amount, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// 発注リクエスト
    /// </summary>
    public class OrderReq
    {
        /// <summary>
        /// The lowercase names matter because this serialized text is exactly what TradeApi signs
        /// and sends.
        /// </summary>
        [JsonProperty("pair")]
        public string Pair { get; set; }
        [JsonProperty("amount")]
        public string Amount { get; set; }
        [JsonProperty("price")]
        public string Price { get; set; }
        [JsonProperty("side")]
        public string Side { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
    }

    /// <summary>
    /// 注文取消リクエスト
    /// </summary>
    public class CancelOrderReq
    {
        [JsonProperty("pair")]
        public string Pair { get; set; }
        [JsonProperty("order_id")]
        public long OrderId { get; set; }
    }

    public static class OrderSide
    {
        public const string BUY = "buy";
        public const string SELL = "sell";
    }

    public static class OrderType
    {
        public const string LIMIT = "limit";
    }

    public static class OrderStatus
    {
        /// <summary>
        /// Only these two open states are defined here, so other statuses have to be compared as
        /// literals.
        /// </summary>
        public const string UNFILLED = "UNFILLED";
        public const string PARTIALLY_FILLED = "PARTIALLY_FILLED";
    }
}
