// BotBitBank の各ジョブのテスト: ビルド済み BotBitBank を一時フォルダで起動し、同じプロセスに置いたスタンドイン取引所と取引させる
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using BitBankExchange;
using Newtonsoft.Json.Linq;
using Xunit;

//BotBitBank は二重起動できないので1つずつ
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BotBitBank.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test and calls Dispose afterwards. So each test gets
    /// its own exchange on a free loopback port and a fresh temp folder, and no orders carry over
    /// between tests.
    /// </summary>
    public class JobTests : IDisposable
    {
        /// <summary>
        /// From the code pages provider, because .NET has no built-in Shift_JIS; the bot's log
        /// files are read in it.
        /// </summary>
        static readonly Encoding sjis = CodePagesEncodingProvider.Instance.GetEncoding("Shift_JIS");

        readonly Exchange exchange;
        readonly string url;
        readonly string dir = newDir();

        public JobTests()
        {
            // Port 0 lets the OS choose a free port, which is released and then given to the
            // exchange.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            url = "http://127.0.0.1:" + port;
            // The market starts at 10000. Requests signed with any other key or secret get error
            // 20001.
            exchange = new Exchange(port, "YOUR_API_KEY", "YOUR_API_SECRET", 10000m);
            exchange.Start();
        }

        public void Dispose()
        {
            exchange.Stop();
        }

        [Fact]
        public void RoundFillsFrontThenBackOrderAndLogsBoth()
        {
            // At 3000 the front buy at 2990 stays open. Lowering the price to 2990 fills it, and
            // the back sell at 3010 waits until the price rises to 3010.
            exchange.SetPrice(3000m);
            writeParams(dir, new { MaeOrderCloseChkInt = 1, AtoOrderCloseChkInt = 1 });
            // The seeded text shows that the bot starts a new API log rather than appending to the
            // old one.
            File.WriteAllText(Path.Combine(dir, "BitBankApiLog.txt"), "前回の通信");

            var bot = start(dir);
            // The price only moves once the first order exists. Moving it earlier would make the
            // bot price its buy from 2990 instead of 3000.
            waitFor(() => orders().Length == 1);
            exchange.SetPrice(2990m);
            waitFor(() => orders().Length == 2);
            exchange.SetPrice(3010m);

            Assert.Equal(0, exit(bot));
            var o = orders();
            //前注文: 買 3000 - 10、数量 10000 / 2990 = 3.34448… を 0.0001 単位で切り捨て
            Assert.Equal(("buy", "2990", "3.3444", "FULLY_FILLED"), (o[0].side, o[0].price, o[0].start_amount, o[0].status));
            //後注文: 売 2990 + 20、数量 前注文の金額 9999.756 / 3010 = 3.32218…
            Assert.Equal(("sell", "3010", "3.3221", "FULLY_FILLED"), (o[1].side, o[1].price, o[1].start_amount, o[1].status));
            Assert.Equal(2, (long)JObject.Parse(read(dir, "lastOrder.txt"))["orderId"]);

            string log = tradeLog(dir);
            Assert.Contains("Order ID :  1", log);
            Assert.Contains("Order ID :  2", log);
            Assert.Contains("Order ID : 2 is  Closed !", log);
            string api = read(dir, "BitBankApiLog.txt");
            Assert.DoesNotContain("前回の通信", api);
            // The signed body must reach the log exactly as sent, with pair before amount.
            Assert.Contains("POST /v1/user/spot/order {\"pair\":\"bcc_jpy\",\"amount\":\"3.3221\"", api);
            // Found in the logged reply, where the exchange serializes order_id first.
            Assert.Contains("\"order_id\":2,", api);
        }

        [Fact]
        public void AmountUnitOrdersInitValueAsIsOnBothSides()
        {
            //差分 0: 両注文とも発注時に約定
            writeParams(dir, new { InitValue = 0.0123m, BaseCurrOrAmount = "AMOUNT", FixBaseCurrOrAmount = "amount", MaeSabun = 0, AtoSabun = 0 });

            Assert.Equal(0, run(dir).code);
            Assert.Equal(new[] { "0.0123", "0.0123" }, orders().Select(o => o.start_amount));
        }

        [Fact]
        public void UnfilledFrontOrderIsCancelledAndPlacedAgainAndUnfilledBackOrderEndsTheRun()
        {
            // The buy at 9990 stays open through three checks at a 10000 market, so it is
            // cancelled and placed again. Once that second order exists the price drops to 9990
            // and fills it. The sell at 10010 then fails two checks with no wait between them.
            writeParams(dir, new { MaeOrderCloseChkCnt = 3, MaeOrderCloseChkInt = 1, AtoOrderCloseChkCnt = 2, AtoOrderCloseChkInt = 0 });

            var bot = start(dir);
            waitFor(() => orders().Length == 2);
            exchange.SetPrice(9990m);

            Assert.Equal(0, exit(bot));
            var o = orders();
            Assert.Equal("CANCELED_UNFILLED", o[0].status);
            Assert.Equal(("buy", "FULLY_FILLED"), (o[^2].side, o[^2].status));
            Assert.Equal(("sell", "10010", "UNFILLED"), (o[^1].side, o[^1].price, o[^1].status));
            //未約定の後注文は次回起動のため注文番号ファイルに残る
            Assert.Equal(o[^1].order_id.ToString(), read(dir, "orderNo.txt"));
            Assert.Contains("Order Cancel OK !", tradeLog(dir));

            //取消拒否(メンテ中)→再発注せず終了、注文番号ファイルは残る
            string refused = newDir();
            // The market is now 9990, so the new buy is at 9980. Suspending makes the cancel after
            // two checks fail with 70004.
            writeParams(refused, new { MaeOrderCloseChkCnt = 2, MaeOrderCloseChkInt = 2 });
            int placed = o.Length;
            bot = start(refused);
            // Order ids keep counting from the first part, so the wait is for any order beyond the
            // earlier count.
            waitFor(() => orders().Length > placed);
            exchange.Suspended = true;

            Assert.Equal(99, exit(bot));
            o = orders();
            Assert.Equal(("buy", "9980", "UNFILLED"), (o[^1].side, o[^1].price, o[^1].status));
            Assert.Equal(o[^1].order_id.ToString(), read(refused, "orderNo.txt"));
        }

        [Fact]
        public void ResumeChecksTheOrderLeftInTheOrderNoFile()
        {
            writeParams(dir, new { MaeSabun = 0, AtoSabun = 0 });
            // Order 1 is a sell at 20000, above the 10000 market, so it stays open.
            exchange.PlaceOrder("bcc_jpy", "sell", "limit", "1", "20000");
            File.WriteAllText(Path.Combine(dir, "orderNo.txt"), "1");

            //未約定
            var open = run(dir);
            // While the recorded order is open the bot exits 1 and places nothing.
            Assert.Equal(1, open.code);
            Assert.Contains("OrderID : 1 Order Open!!", open.output);
            Assert.Single(orders());

            //約定済み→取引続行
            exchange.SetPrice(20000m);
            // At 20000 the old sell fills, and the new buy and sell at 20000 each fill on
            // placement, which makes three orders.
            Assert.Equal(0, run(dir).code);
            Assert.Equal(3, orders().Length);

            //取引所エラー(50009)
            File.WriteAllText(Path.Combine(dir, "orderNo.txt"), "99");
            // Order 99 does not exist, so the lookup returns 50009 and the bot exits 99 without
            // ordering.
            Assert.Equal(99, run(dir).code);
            Assert.Equal(3, orders().Length);
        }

        [Fact]
        public void StartUpChecksStopBeforeAnyOrder()
        {
            // dir has no InitParam.json yet, so loading fails.
            Assert.Equal(99, run(dir).code);
            Assert.Contains("初期パラメータファイル読み込み不正", read(dir, "NoRunErr.txt"));

            string badKey = newDir();
            // This ApiKey value has to be refused before any request is made.
            writeParams(badKey, new { ApiKey = "AAAAAAA=" });
            Assert.Equal(99, run(badKey).code);
            Assert.Contains("ApiKeyまたはApiSecretが不正です", read(badKey, "NoRunErr.txt"));

            string zero = newDir();
            writeParams(zero, new { InitValue = 0 });
            Assert.Equal(99, run(zero).code);
            Assert.Contains("初期数量金額が0です", tradeLog(zero));

            string unit = newDir();
            writeParams(unit, new { FixBaseCurrOrAmount = "yen" });
            Assert.Equal(99, run(unit).code);
            Assert.Contains("基準単位,固定単位が不正です", tradeLog(unit));
            // None of the four failed starts may reach the order endpoint.
            Assert.Empty(orders());

            writeParams(dir, new { });
            var first = start(dir);
            try
            {
                // The first bot's order shows it is running before the second one starts.
                waitFor(() => orders().Length == 1);
                string second = newDir();
                writeParams(second, new { });
                Assert.Equal(99, run(second).code);
                Assert.Contains("二重起動しました", read(second, "NoRunErr.txt"));
                Assert.Single(orders());
            }
            finally
            {
                // Killed rather than awaited, so the test does not depend on how long the open buy
                // keeps being checked.
                first.Kill();
            }
        }

        [Fact]
        public void MaintenanceRefusalIsRetriedUntilResumed()
        {
            writeParams(dir, new { MaeOrderCloseChkInt = 1, AtoOrderCloseChkCnt = 2, AtoOrderCloseChkInt = 0 });
            // Counts refused requests in the bot's logged replies, where the exchange writes the
            // error as "code":70004.
            Func<int> refusals = () => Regex.Matches(read(dir, "BitBankApiLog.txt"), "\"code\":70004").Count;

            //前注文
            exchange.Suspended = true;
            var bot = start(dir);
            // Two refusals show the bot retries instead of exiting.
            waitFor(() => refusals() >= 2);
            exchange.Suspended = false;
            waitFor(() => orders().Length == 1);

            //後注文
            exchange.Suspended = true;
            // 9990 fills the waiting buy at 10000 - 10 even while suspended, because SetPrice
            // ignores Suspended. The back sell is then refused until resume.
            exchange.SetPrice(9990m);
            waitFor(() => refusals() >= 4);
            exchange.Suspended = false;

            // The sell at 10010 stays open at a 9990 market through two checks, and the run still
            // ends with 0.
            Assert.Equal(0, exit(bot));
            //後注文価格は 前注文 9990 + 20 のまま
            Assert.Equal(("sell", "10010"), (orders()[1].side, orders()[1].price));
        }

        [Fact]
        public void RefusedOrderOrMissingPriceEndsTheRun()
        {
            //前注文: 数量が最小値未満→0→40001
            writeParams(dir, new { InitValue = 0.00001m, BaseCurrOrAmount = "amount" });
            Assert.Equal(2, run(dir).code);
            Assert.Contains("orderPost Err! Res :  40001", tradeLog(dir));

            //後注文: 価格がマイナス
            string back = newDir();
            // The buy at 10000 fills, and the sell would be at 10000 - 20000. Only the buy reaches
            // the order list.
            writeParams(back, new { MaeSabun = 0, AtoSabun = -20000 });
            Assert.Equal(3, run(back).code);
            Assert.Equal(("buy", "FULLY_FILLED"), (orders().Single().side, orders().Single().status));

            //価格取得不可
            string noPrice = newDir();
            writeParams(noPrice, new { });
            // With the listener closed the ticker request fails, so the bot exits 1.
            exchange.Stop();
            var res = run(noPrice);
            Assert.Equal(1, res.code);
            Assert.Contains("Not Get Last Price!!", res.output);
        }

        static string newDir()
        {
            return Directory.CreateTempSubdirectory("botbitbank").FullName;
        }

        //同梱の InitParam.json に上書きして置く
        static void writeParams(string folder, object overrides)
        {
            // Starts from the InitParam.json next to the test binaries and merges the overrides
            // over matching keys, so each test names only what differs.
            var p = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "InitParam.json")));
            p.Merge(JObject.FromObject(overrides));
            File.WriteAllText(Path.Combine(folder, "InitParam.json"), p.ToString());
        }

        Process start(string folder)
        {
            var info = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "BotBitBank"))
            {
                WorkingDirectory = folder,
                RedirectStandardOutput = true,
            };
            // ApiSettings reads these, so both of the bot's clients talk to this test's exchange.
            info.Environment["BITBANK_PUBLIC_URL"] = url;
            info.Environment["BITBANK_PRIVATE_URL"] = url;
            return Process.Start(info);
        }

        static int exit(Process bot)
        {
            // A two-minute limit, so a stuck bot fails the test instead of hanging it.
            Assert.True(bot.WaitForExit(120000), "BotBitBank did not end");
            return bot.ExitCode;
        }

        (int code, string output) run(string folder)
        {
            var bot = start(folder);
            // All output is read before waiting, so a full stdout pipe cannot stall the bot.
            string output = bot.StandardOutput.ReadToEnd();
            return (exit(bot), output);
        }

        ExchangeOrder[] orders()
        {
            // Uses the same lock as the exchange, so no order is half added. The copied array
            // still holds the live objects, whose status can change later.
            lock (exchange.Orders)
            {
                return exchange.Orders.ToArray();
            }
        }

        static string read(string folder, string name)
        {
            return File.ReadAllText(Path.Combine(folder, name), sjis);
        }

        static string tradeLog(string folder)
        {
            // Single throws unless exactly one trade log matches, so each run folder must hold
            // exactly one.
            return File.ReadAllText(Directory.GetFiles(folder, "BBankBchAuto_*.txt").Single(), sjis);
        }

        //取引所・ファイルの状態を待つ(遅いマシンでも固定待ちにしない)
        static void waitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                try
                {
                    // IOException is skipped because the bot may be writing the file at that
                    // moment.
                    if (condition()) return;
                }
                catch (IOException)
                {
                }
                // Polls every 50 ms for up to 120 seconds, then fails.
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(120), "timed out");
                Thread.Sleep(50);
            }
        }
    }
}
