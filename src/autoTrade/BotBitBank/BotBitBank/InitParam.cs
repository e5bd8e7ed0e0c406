/*
 * Shapes for the bot's JSON settings file, for the record written for the last completed order,
 * and constants naming the two units the initial value can be given in.
 */
namespace BotBitBank
{
    /// <summary>
    /// 初期パラメータ(InitParam.json)
    /// </summary>
    class InitParam
    {
        //暗号化済み(Base64)
        public string ApiKey { get; set; }
        public string ApiSecret { get; set; }

        public string TradePair { get; set; }
        /// <summary>
        /// How this is read depends on BaseCurrOrAmount: as a money amount divided by price, or
        /// used as the quantity itself.
        /// </summary>
        public decimal InitValue { get; set; }
        public decimal MaeSabun { get; set; }
        public decimal AtoSabun { get; set; }
        public string BaseCurrOrAmount { get; set; }
        public string FixBaseCurrOrAmount { get; set; }
        public string MaeOrderType { get; set; }

        //確認間隔は秒
        public int MaeOrderCloseChkCnt { get; set; }
        public int MaeOrderCloseChkInt { get; set; }
        public int AtoOrderCloseChkCnt { get; set; }
        public int AtoOrderCloseChkInt { get; set; }
        public int RunCntMax { get; set; }
        public bool AtoRetryFlg { get; set; }

        public string LastCloseOrderFilePath { get; set; }
        public string OrderNoFileName { get; set; }
        public string TradeLogFld { get; set; }
    }

    /// <summary>
    /// 完了注文(最終注文ファイル出力)
    /// </summary>
    class LastCloseOrder
    {
        public string Pair { get; set; }
        public string Price { get; set; }
        public string Amount { get; set; }
        public string Side { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Lowercase name, so it serializes as "orderId".
        /// </summary>
        public long orderId { get; set; }
    }

    /// <summary>
    /// 初期数量金額の単位
    /// </summary>
    static class OrderBaseCurrOrAmount
    {
        //金額(数量 = 金額 / 価格)
        public const string BASECURR = "basecurr";
        //数量
        public const string AMOUNT = "amount";
    }
}
