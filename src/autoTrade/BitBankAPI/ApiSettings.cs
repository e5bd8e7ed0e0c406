/*
 * Holds the log path and base URLs for the API clients, where each URL is read from its
 * environment variable when an instance is created, falling back to the public host.
 */
using System;

namespace BitBankAPI
{
    /// <summary>
    /// API接続設定
    /// </summary>
    public class ApiSettings
    {
        //HTTP通信ログ(作業フォルダ)
        public string apiLogPath = "BitBankApiLog.txt";

        //環境変数があればそちらの URL へ接続
        public string publicUrl = Environment.GetEnvironmentVariable("BITBANK_PUBLIC_URL") ?? "https://public.bitbank.cc";
        public string privateUrl = Environment.GetEnvironmentVariable("BITBANK_PRIVATE_URL") ?? "https://api.bitbank.cc";
    }
}
