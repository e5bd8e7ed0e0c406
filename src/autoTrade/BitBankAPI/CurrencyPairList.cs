/*
 * Fixed trading limits per currency pair, keyed by pair name: the smallest and largest order
 * amount and the price step.
 */
using System.Collections.Generic;

namespace BitBankAPI
{
    /// <summary>
    /// 通貨ペア情報
    /// </summary>
    public class CurrencyPair
    {
        //数量最小値(数量単位)
        public decimal ItemUnitMin { get; set; }
        //数量最大値
        public decimal ItemUnitMax { get; set; }
        //価格単位
        public decimal AuxUnitMin { get; set; }
    }

    /// <summary>
    /// 通貨ペア一覧
    /// </summary>
    public class CurrencyPairList
    {
        /// <summary>
        /// Each list instance builds its own dictionary, so a change to one does not reach the
        /// others. Reading a pair that is not listed through the indexer throws
        /// KeyNotFoundException. Yen pairs step by 1 or 0.001, and pairs priced in BTC step by
        /// 0.00000001.
        /// </summary>
        public Dictionary<string, CurrencyPair> CurrencyPairs = new Dictionary<string, CurrencyPair>()
        {
            { "btc_jpy",  new CurrencyPair { ItemUnitMin = 0.0001m, ItemUnitMax = 1000m, AuxUnitMin = 1m } },
            { "xrp_jpy",  new CurrencyPair { ItemUnitMin = 0.0001m, ItemUnitMax = 1000m, AuxUnitMin = 0.001m } },
            { "ltc_btc",  new CurrencyPair { ItemUnitMin = 0.0001m, ItemUnitMax = 1000m, AuxUnitMin = 0.00000001m } },
            { "eth_btc",  new CurrencyPair { ItemUnitMin = 0.0001m, ItemUnitMax = 1000m, AuxUnitMin = 0.00000001m } },
            { "mona_jpy", new CurrencyPair { ItemUnitMin = 0.0001m, ItemUnitMax = 1000m, AuxUnitMin = 0.001m } },
            { "mona_btc", new CurrencyPair { ItemUnitMin = 0.0001m, ItemUnitMax = 1000m, AuxUnitMin = 0.00000001m } },
            { "bcc_jpy",  new CurrencyPair { ItemUnitMin = 0.0001m, ItemUnitMax = 1000m, AuxUnitMin = 1m } },
            { "bcc_btc",  new CurrencyPair { ItemUnitMin = 0.0001m, ItemUnitMax = 1000m, AuxUnitMin = 0.00000001m } },
        };
    }
}
