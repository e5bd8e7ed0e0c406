/*
 * Turns numeric error codes from exchange responses into short English messages for logs.
 */
namespace BitBankAPI
{
    /// <summary>
    /// エラーコード→メッセージ
    /// </summary>
    public static class ErrorReason
    {
        /// <summary>
        /// Pure lookup with no state. Any code not listed, 0 included, falls to default, so 12345
        /// gives "unknown error code 12345.".
        /// </summary>
        public static string getErrorMsg(int code)
        {
            switch (code)
            {
                case 10000: return "URL not found.";
                // Six different codes share this text, so the message alone cannot show which code
                // came back. Log the number as well where the difference matters.
                case 10001: case 10003: case 70001: case 70002: case 70003: case 70012: return "system error.";
                case 10002: return "malformed request.";
                case 10005: return "timeout.";
                case 20001: return "authentication failed.";
                case 20002: return "invalid api key.";
                case 20003: return "api key not found.";
                case 20004: return "invalid nonce.";
                case 20005: return "invalid signature.";
                case 30001: return "amount is missing.";
                case 30006: return "order id is missing.";
                case 30009: return "pair is missing.";
                case 30012: return "price is missing.";
                case 30013: return "side is missing.";
                case 30015: return "type is missing.";
                case 40001: return "invalid amount.";
                case 40013: return "invalid order id.";
                case 40017: return "invalid pair.";
                case 40020: return "invalid price.";
                case 40021: return "invalid side.";
                case 40024: return "invalid type.";
                case 50009: return "order not found.";
                case 50010: return "order can not be cancelled.";
                case 60001: return "insufficient funds.";
                // Five limit codes also share one message.
                case 60002: case 60003: case 60004: case 60005: case 60006: return "amount or price beyond its limit.";
                case 70004: return "trade temporarily unavailable.";
                case 70005: return "buy orders are suspended.";
                case 70006: return "sell orders are suspended.";
                // This method only names the condition and never retries. Whether to retry after
                // 70011 or 70004 is left to the caller.
                case 70011: return "system busy, please retry.";
                default: return "unknown error code " + code + ".";
            }
        }
    }
}
