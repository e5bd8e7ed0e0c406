// bitbank REST API のスタンドイン(代替)。本物の取引所ではありません。
// 起動: BitBankExchange <port> <apiKey> <apiSecret> <price>
// 標準入力の1行: 新しい市場価格 / suspend / resume
using System;
using System.Globalization;

namespace BitBankExchange
{
    class Program
    {
        static void Main(string[] args)
        {
            var exchange = new Exchange(int.Parse(args[0]), args[1], args[2], decimal.Parse(args[3], CultureInfo.InvariantCulture));
            exchange.Start();
            Console.WriteLine("BitBankExchange (stand-in) http://127.0.0.1:" + args[0] + " price " + args[3]);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "suspend")
                {
                    exchange.Suspended = true;
                }
                else if (line == "resume")
                {
                    exchange.Suspended = false;
                }
                else if (decimal.TryParse(line, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal price))
                {
                    // The price moves only when a line is typed, not with trading as on the real
                    // exchange.
                    exchange.SetPrice(price);
                }
                Console.WriteLine("price " + exchange.Price + (exchange.Suspended ? " (suspended)" : ""));
            }
        }
    }
}
