/*
 * Runs an unattended two-leg limit-order cycle on one BitBank trading pair: an entry order (前注文)
 * priced from the current ticker, then an opposite-side exit order (後注文) priced from the entry
 * price. Main loads and decrypts settings, refuses to start while another copy runs or while a
 * previously recorded order is still open, and then repeats entry and exit up to RunCntMax times.
 * The helpers share static state: settings in initParam, the request built by maeOrderSettings or
 * atoOrderSettings in orderReq, and the results orderPost leaves in lastOrderId, remainAmount and
 * resErrMsg. Each placed order's id is saved to a file so a restart can detect an open order, and
 * each closed order is saved as JSON. Status helpers return small integer codes that Main turns
 * into retries or distinct process exit codes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BitBankAPI;

namespace BotBitBank
{
    /// <summary>
    /// Everything is static, so helpers talk to each other through the fields below rather than
    /// through parameters and return values alone.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Both file names are relative, so they resolve against the working directory. Errors
        /// before the trade log path is known go to the first file.
        /// </summary>
        const string InitErrLogPath = "NoRunErr.txt";
        const string initParamsPath = "InitParam.json";
        /// <summary>
        /// Key passed to AltObject.DecryptString to turn the encrypted ApiKey and ApiSecret from
        /// the settings file into usable credentials.
        /// </summary>
        const string cryptKey = "YOUR_CRYPT_KEY";

        /// <summary>
        /// Created in Main only after the credentials are decrypted; every private call (orders,
        /// cancels, order status) goes through trdApi.
        /// </summary>
        static TradeApi trdApi;
        static PublicApi pubApi;

       /// <summary>
       /// These defaults are overwritten from initParam in Main before any order is placed, so the
       /// settings file decides the real locations.
       /// </summary>
       static string lastCloseOrderFilePath = @"E:\AutoTradeLastOrder\BitBank\lastOrder.txt";
       static string orderNoFileName = @"E:\AutoTradeLastOrder\BitBank\orderNo.txt";

       /// <summary>
       /// Folder prefix; a timestamped file name is appended to it, so it must end with a path
       /// separator.
       /// </summary>
       static string tradeLogFld = @"E:\AutoTradeLog\BitBankLog\";


       /// <summary>
       /// Text of the most recent error. It is overwritten by each failing helper and only logged
       /// or printed, never checked.
       /// </summary>
       static string ErrMsg = "";

       /// <summary>
       /// Snapshot of the request most recently sent by orderPost, with the exchange's order id
       /// added on success; writeLastOrder serializes it.
       /// </summary>
       static LastCloseOrder lastorder;

       /// <summary>
       /// Entry price times entry amount, set by maeOrderSettings. atoOrderSettings divides it by
       /// the exit price when the exit amount is not fixed.
       /// </summary>
       static decimal totalMoney = 0;
       static String logPath ;
       /// <summary>
       /// Ticker price used to price the entry order; getLastPrice returns 0 on failure, and Main
       /// exits on 0.
       /// </summary>
       static decimal lastPrice;
       /// <summary>
       /// Carries from the entry leg into the exit leg: atoOrderSettings adds AtoSabun to whatever
       /// value is here, so its value before that call matters.
       /// </summary>
       static decimal orderPrice;
       static decimal orderAmount;

       /// <summary>
       /// Id of the order placed most recently, or an empty string when orderPost failed; Main uses
       /// the empty string to detect failure.
       /// </summary>
       static String lastOrderId = String.Empty;
       /// <summary>
       /// Last error message from the exchange. It is not cleared on success, so it is compared
       /// only right after orderPost returns an empty id.
       /// </summary>
       static String resErrMsg = String.Empty;

       /// <summary>
       /// Per-pair limits looked up by TradePair: quantity minimum and maximum and the price
       /// minimum used for rounding.
       /// </summary>
       static CurrencyPairList pairs;

       /// <summary>
       /// Loaded from InitParam.json by readInitParams. Main then decrypts the credentials in place
       /// and forces AtoRetryFlg to false.
       /// </summary>
       static InitParam initParam;
       /// <summary>
       /// Rebuilt from scratch by each settings call, then read by orderPost, so a settings call
       /// must run before every post.
       /// </summary>
       static OrderReq orderReq;
       /// <summary>
       /// Quantity still unfilled as reported in the post response; 0 means the order filled at
       /// once and waiting is skipped.
       /// </summary>
       static decimal remainAmount;

        /// <summary>
        /// Startup order matters: single-instance check, settings load, path setup, credential
        /// decryption, validation, API creation, recovery of a saved order, then the trading loops.
        /// Each fatal startup failure calls Environment.Exit, so later steps can rely on earlier
        /// ones having succeeded.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            //Shift_JIS 利用のためエンコーディング登録
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            // These flags drive the nested loops: orderCloseFlg ends one leg, runEndFlg ends the
            // whole run, and aftRetryFlg records that the exit order has already been re-placed
            // once.
            pairs = new CurrencyPairList();
            bool orderCloseFlg = false;
            bool runEndFlg = false;
            bool aftRetryFlg = false;

            //多重起動防止
            if (System.Diagnostics.Process.GetProcessesByName(
                System.Diagnostics.Process.GetCurrentProcess().ProcessName).Length > 1)
            {
                // More than one process with this executable's name means another copy is running;
                // it exits with 99 before touching any order files.
                AltObject.txtFileOut(InitErrLogPath, "二重起動しました");
                System.Environment.Exit(99);
            }


            //初期パラメータファイル読込
            if (!readInitParams())
            {
                AltObject.txtFileOut(InitErrLogPath, "初期パラメータファイル読み込み不正");
                System.Environment.Exit(99);
            }

            // Overwrite the compiled-in defaults before logPath is built and before the saved
            // order id is read.
            lastCloseOrderFilePath = initParam.LastCloseOrderFilePath;
            orderNoFileName = initParam.OrderNoFileName;
            tradeLogFld = initParam.TradeLogFld;

            // One new log file per run, for example BBankBchAuto_20240101093000.txt, made from the
            // yyyyMMddHHmmss timestamp.
            logPath = tradeLogFld + "BBankBchAuto_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt";

            //暗号化解除
            try
            {
                string ret = string.Empty;
                // An empty result counts as a bad key, as does any exception thrown during
                // decryption; both end the run with code 99.
                ret =  AltObject.DecryptString(initParam.ApiKey, cryptKey);
                if (string.IsNullOrEmpty(ret))
                {
                    AltObject.txtFileOut(InitErrLogPath, "ApiKeyが不正です");
                    System.Environment.Exit(99);

                }
                initParam.ApiKey = ret;

                ret = string.Empty;
                ret = AltObject.DecryptString(initParam.ApiSecret, cryptKey);
                if (string.IsNullOrEmpty(ret))
                {
                    AltObject.txtFileOut(InitErrLogPath, "ApiSecretが不正です");
                    System.Environment.Exit(99);

                }
                initParam.ApiSecret = ret;

            }
            catch (Exception)
            {
                AltObject.txtFileOut(InitErrLogPath, "ApiKeyまたはApiSecretが不正です");
                System.Environment.Exit(99);
            }

            // Forced off regardless of the settings file, so the exit leg never takes its cancel
            // and re-place branch.
            initParam.AtoRetryFlg = false;

            // A zero InitValue would give a zero amount, or a zero divisor later through
            // totalMoney, so it is rejected up front; this message goes to the trade log, not to
            // InitErrLogPath.
            if (initParam.InitValue == 0)
            {
                AltObject.txtFileOut(logPath, "初期数量金額が0です");
                System.Environment.Exit(99);

            }

            // Both settings are lowercased and must equal one of the two OrderBaseCurrOrAmount
            // constants; BaseCurrOrAmount sizes the entry order and FixBaseCurrOrAmount sizes the
            // exit order.
            if ((!(initParam.FixBaseCurrOrAmount.ToLower() == OrderBaseCurrOrAmount.BASECURR
                || initParam.FixBaseCurrOrAmount.ToLower() == OrderBaseCurrOrAmount.AMOUNT))
            || (!(initParam.BaseCurrOrAmount.ToLower() == OrderBaseCurrOrAmount.BASECURR
                ||initParam.BaseCurrOrAmount.ToLower() == OrderBaseCurrOrAmount.AMOUNT)))
            {
                AltObject.txtFileOut(logPath, "基準単位,固定単位が不正です");
                System.Environment.Exit(99);
            }

            //変数初期化処理
            trdApi = new TradeApi(initParam.ApiKey, initParam.ApiSecret);
            pubApi = new PublicApi();
            // Clears the HTTP log left by the previous run; a missing file or locked file is
            // ignored.
            try
            {
                //HTTP通信ログ削除
                System.IO.File.Delete(trdApi.settings.apiLogPath);
            }
            catch
            {

            }
            lastPrice = default;

            //注文番号ファイル読込
            lastOrderId = orderNoFileRead();

            // A non-empty saved id means a previous run placed an order. If it is closed, the file
            // is cleared and trading starts. If it is still open, the run exits with 1 so the two
            // runs never hold orders at once. If the status cannot be read, the run exits with 99.
            if (lastOrderId != "")
            {
                int ret = chkOrderClose(lastOrderId, initParam.TradePair);

                if(ret == 0)
                {
                    //オーダー終了
                    orderNoFileOut("");

                }else if(ret == 1)
                {
                    AltObject.txtFileOut(logPath, "OrderID : " + lastOrderId + " Order Open!!");
                    System.Console.WriteLine("OrderID : " + lastOrderId + " Order Open!!");
                    System.Environment.Exit(1);

                }else if(ret == 9)
                {
                    //NG
                    System.Environment.Exit(99);

                }
            }


            // Each pass of this loop is one full entry-and-exit cycle; RunCntMax caps the number
            // of cycles, e.g. RunCntMax 3 allows passes 1 to 3 and stops on the 4th.
            int loopCnt = 0;
            while (!runEndFlg)
            {
                loopCnt++;


                //ループまわしすぎ防止
                if (loopCnt > initParam.RunCntMax)
                {
                    runEndFlg = true;
                    continue;
                }

                orderCloseFlg = false;
                // The entry leg repeats until an entry order is known to be closed. A cancelled,
                // unfilled entry loops back here and is re-priced from a fresh ticker.
                while (!orderCloseFlg)
                {
                    //前注文
                    //直近価格取得
                    lastPrice = getLastPrice(initParam.MaeOrderType);

                    // getLastPrice returns 0 for both API errors and exceptions, so 0 here means
                    // no usable price and the run ends with code 1.
                    if (lastPrice == 0)
                    {
                        AltObject.txtFileOut(logPath, "Not Get Last Price!!");
                        System.Console.WriteLine("Not Get Last Price!!");
                        System.Environment.Exit(1);
                    }

                    // The side passed in is MaeOrderType itself, so BUY takes the ticker's SellDec
                    // and SELL takes its BuyDec as lastPrice.
                    maeOrderSettings(initParam.MaeOrderType);
                    AltObject.txtFileOut(logPath, "*---* 前注文 *---*");

                    lastOrderId = orderPost();
                    if (lastOrderId == string.Empty)
                    {
                        // Only this exact exchange message is retried, after a 2-second sleep;
                        // continue returns to the top of the leg, so price and request are
                        // rebuilt. Any other post failure exits with code 2.
                        if(resErrMsg == "trade temporarily unavailable.")
                        {
                            //一時的に注文を受け付けていません。リトライ
                            System.Threading.Thread.Sleep(2000);

                            continue;

                        }else
                        {
                            //注文エラー
                            System.Environment.Exit(2);
                        }
                    }

                    //注文完了だったら抜ける
                    if (remainAmount == 0)
                    {
                        // The entry filled immediately, so no status polling or cancel is needed.
                        orderCloseFlg = true;
                        continue;
                    }


                    orderCloseFlg = false;
                    int i = 0;
                    while (!orderCloseFlg)
                    {
                        //注文終了待ち
                        i++;
                        // The counter is checked after it is incremented, so MaeOrderCloseChkCnt 5
                        // allows at most 4 status checks before giving up and cancelling.
                        if (i >= initParam.MaeOrderCloseChkCnt)
                        {
                            break;
                        }

                        //約定確認
                        int ret = chkOrderClose(lastOrderId, initParam.TradePair);
                        // 0 means closed, 1 means still open (sleep MaeOrderCloseChkInt seconds),
                        // 9 means the status could not be read; an error is only logged and uses
                        // up one attempt without sleeping.
                        if(ret == 0)
                        {
                            //終了
                            AltObject.txtFileOut(logPath, DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "   Order is  Closed ! " + Environment.NewLine);
                            orderCloseFlg = true;

                        }else if(ret == 1)
                        {
                            //終了未確認
                            System.Threading.Thread.Sleep(initParam.MaeOrderCloseChkInt * 1000);
                        }else if(ret == 9)
                        {
                            //エラー
                                                        
                            ErrMsg = "前注文 chkOrderClose Err! ";
                            Console.WriteLine(ErrMsg);
                            AltObject.txtFileOut(logPath, ErrMsg);
                        }
                    }

                    //注文終了しなかったら→注文キャンセル
                    if (!orderCloseFlg)
                    {
                        // A result of 0 means the order was cancelled, so the leg loops and
                        // re-places. A result of 1 means it could not be cancelled and is treated
                        // as closed. Any other value exits with 99.
                        int cenRet = orderCancelAndChk(lastOrderId);
                        if (cenRet != 0)
                        {
                            if (cenRet == 1)
                            {
                                //キャンセル失敗→注文終了
                                orderCloseFlg = true;
                            }else
                            {
                                //キャンセル失敗
                                System.Environment.Exit(99);
                            }

                        }


                    }else
                    {
                        //注文終了の場合
                        writeLastOrder();
                    }

                }

                //後注文
                orderCloseFlg = false;
                // The exit side is the opposite of MaeOrderType, lowercased for the comparison;
                // orderPrice still holds the entry price here, and atoOrderSettings offsets it.
                aftRetryFlg = false;
                while (!orderCloseFlg)
                {

                    atoOrderSettings(initParam.MaeOrderType.ToLower() == OrderSide.BUY ? OrderSide.SELL : OrderSide.BUY);
                    AltObject.txtFileOut(logPath, "*---* 後注文 *---*");

                    lastOrderId = orderPost();
                    if (lastOrderId == string.Empty)
                    {
                        // atoOrderSettings adds AtoSabun every time it runs, so the price is
                        // rolled back before retrying. For example, with entry 995 and AtoSabun 10
                        // the first try is 1005. Rolling back to 995 makes the retry 1005 again
                        // instead of 1015.
                        if (resErrMsg == "trade temporarily unavailable.")
                        {
                            //メンテ中 リトライ
                            //再設定で後注文差分が重ならないよう価格を戻す
                            orderPrice = orderPrice - initParam.AtoSabun;
                            System.Threading.Thread.Sleep(2000);

                            continue;

                        }
                        else
                        {
                            //注文エラー
                            System.Environment.Exit(3);
                        }
                    }



                    //注文終了だったら抜ける
                    if (remainAmount == 0)
                    {
                        // The exit filled immediately. This branch does not call writeLastOrder,
                        // and the outer loop then starts the next cycle.
                        AltObject.txtFileOut(logPath, DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "   Order is  Closed ! " + Environment.NewLine);
                        orderCloseFlg = true;
                        continue;
                    }


                    orderCloseFlg = false;
                    int i = 0;
                    while (!orderCloseFlg)
                    {
                        //注文終了待ち
                        i++;
                        // When AtoOrderCloseChkCnt runs out, one of two things happens. With retry
                        // disabled, or after one retry, the run ends and the exit order stays open
                        // on the exchange. Its id remains in the order-number file, so the next
                        // start exits with 1 until that order closes.
                        if (i >= initParam.AtoOrderCloseChkCnt)
                        {
                            if(!initParam.AtoRetryFlg || aftRetryFlg)
                            {
                                runEndFlg = true;
                                //注文終了
                                break;
                            }

                            //一定回数超えていたら注文キャンセル
                            int cenRet = orderCancelAndChk(lastOrderId);
                            // Same meaning of the cancel result as in the entry leg. A 1 is logged
                            // as closed and ends this wait, and writeLastOrder then records it.
                            if (cenRet != 0)
                            {
                                if (cenRet == 1)
                                {
                                    //キャンセル失敗→注文終了
                                    orderCloseFlg = true;
                                    AltObject.txtFileOut(logPath, DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "   Order is  Closed ! " + Environment.NewLine);
                                    break;
                                }
                                else
                                {
                                    //キャンセル失敗
                                    System.Environment.Exit(99);
                                }

                            }

                            //再注文
                            orderPrice = getLastPrice();

                            // The re-placed exit order starts from the plain last traded price,
                            // because getLastPrice is called without a side; atoOrderSettings then
                            // adds AtoSabun again.
                            if (orderPrice == 0)
                            {
                                AltObject.txtFileOut(logPath, "Not Get Last Price(Ato Retry)!!");
                                System.Console.WriteLine("Not Get Last Price(Ato Retry)!!");
                                System.Environment.Exit(4);
                            }
                            // Allows exactly one re-placement; the next timeout sees aftRetryFlg
                            // and ends the run instead.
                            aftRetryFlg = true;
                            break;
                        }
                        //約定確認
                        int ret = chkOrderClose(lastOrderId, initParam.TradePair);
                        if (ret == 0)
                        {
                            //終了
                            orderCloseFlg = true;

                        }
                        else if (ret == 1)
                        {
                            //終了未確認
                            System.Threading.Thread.Sleep(initParam.AtoOrderCloseChkInt * 1000);
                        }
                        else if (ret == 9)
                        {
                            //エラー
                            ErrMsg = "後注文 chkOrderClose Err! ";
                            Console.WriteLine(ErrMsg);
                            AltObject.txtFileOut(logPath, ErrMsg);
                        }
                    }

                    // Only an exit order confirmed closed is written as the last closed order.
                    if (orderCloseFlg)
                    {
                        writeLastOrder();

                    }

                    // Leaving the exit loop with runEndFlg set also ends the outer loop, so Main
                    // returns and the process ends.
                    if (runEndFlg)
                    {
                        break;

                    }


                }


            }



        }


        /// <summary>
        /// Cancels and, if the exchange refuses, checks whether the order already finished. It
        /// returns 0 when cancelled, 1 when the caller should treat the order as done, and 9 when
        /// the cancel call failed. When the status re-check errors, the result is also forced to 1
        /// so the caller stops waiting on that order.
        /// </summary>
        static int orderCancelAndChk(string orderId)
        {
            string outStr = string.Empty;

            outStr = outStr + "======== Order Cancel ==========" + Environment.NewLine;
            outStr = outStr + "Order ID : " + orderId + Environment.NewLine;
            // orderCancel returns 1 only for exchange codes 50009 and 50010, which are the "cannot
            // act in this state" and "already completed" cases.
            int retCen = orderCancel(lastOrderId);
            if (retCen == 0)
            {
                outStr = outStr + "Order Cancel OK ! " + Environment.NewLine;
                //キャンセルOK→最初から実行
                AltObject.txtFileOut(logPath, outStr);

            }
            else if (retCen == 1)
            {
                //注文終了の場合が考えられるので再確認
                int retChk = chkOrderClose(lastOrderId, initParam.TradePair);
                // A closed order on re-check confirms the refusal was because it had already
                // filled.
                if (retChk == 0)
                {
                    //CLOSE
                    outStr = outStr + "Order Cancel NG ! Order Closed " + Environment.NewLine;
                    AltObject.txtFileOut(logPath, outStr);

                }
                else if (retChk == 9)
                {
                    ErrMsg = "注文キャンセル処理 chkOrderClose Err! ";
                    Console.WriteLine(ErrMsg);
                    AltObject.txtFileOut(logPath, outStr + ErrMsg);
                    //処理終了
                    retCen = 1;

                }

            }
            else
            {
                ErrMsg = "注文キャンセル処理 Err! ";
                Console.WriteLine(ErrMsg);
                AltObject.txtFileOut(logPath, outStr + ErrMsg);
                // Every other orderCancel result, including 99 for an unparsable id, collapses to
                // 9, which both callers treat as fatal.
                retCen = 9;

            }
            return retCen;
        }
        /// <summary>
        /// 注文しているものが終了しているか取得
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        static int chkOrderClose(string orderId, string pair)
        {
            // Returns 0 for closed, 1 for unfilled or partially filled, and 9 for a bad id, an API
            // failure or an exception. Any status other than the two open ones counts as closed.
            int ret = 0;
            long id;
            string outStr = string.Empty;

            // An empty pair string falls back to the configured trading pair.
            if(pair == "")
            {
                pair = initParam.TradePair;
            }
            try
            {
                try
                {
                    // The API takes a numeric id; the id comes from the order-number file or a
                    // post response, and anything that does not parse as long is reported as error
                    // 9 without calling the exchange.
                    id = long.Parse(orderId);
                }
                catch
                {
                    ErrMsg = "chkOrderClose Err! : OrderIDが数値以外!!!";
                    AltObject.txtFileOut(logPath, ErrMsg);
                    return 9;

                }

                //httpメソッドはtask returnなのでここで呼び出し
                var res = trdApi.GetOrderInfo(pair, id).Result;
                // Result blocks on the async call, so this method and its callers stay
                // synchronous.
                if (res.Success == 1)
                {
                    if (res.Data.Status == OrderStatus.UNFILLED || res.Data.Status == OrderStatus.PARTIALLY_FILLED)
                    {
                        //未約定
                        outStr = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "   Order ID : " + orderId + " is Not Close! " + Environment.NewLine;
                        ret = 1;
                    }else
                    {
                        //約定
                        outStr = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "   Order ID : " + orderId + " is  Closed ! " + Environment.NewLine;

                    }

                    AltObject.txtFileOut(logPath, outStr);

                }
                else
                {
                    // The error code and its translated message are logged, and the message is
                    // also kept in resErrMsg.
                    outStr = "chkOrderClose Err! :"+ Environment.NewLine
                            + res.Data.ErrorCode.ToString() + ":" + ErrorReason.getErrorMsg(res.Data.ErrorCode) + Environment.NewLine;


                    outStr = outStr + "Return Error! :"+ Environment.NewLine
                        + res.Data.ErrorCode.ToString() + ":" + ErrorReason.getErrorMsg(res.Data.ErrorCode) + Environment.NewLine;
                   resErrMsg = ErrorReason.getErrorMsg(res.Data.ErrorCode);
                    AltObject.txtFileOut(logPath, outStr);
                    ret = 9;

                }
            }
            catch (Exception ex)
            {
                ErrMsg = "chkOrderClose Err! :" + ex.Message;
                Console.WriteLine(ErrMsg);
                AltObject.txtFileOut(logPath, ErrMsg);
                ret = 9;
            }

            return ret;
        }


        /// <summary>
        /// 直近価格取得
        /// </summary>
        /// <param name="side"></param>
        /// <returns></returns>
        static decimal getLastPrice(string side = "")
        {
            // The side picks which ticker field is used. BUY uses SellDec, the price a buyer would
            // pay, and SELL uses BuyDec. Anything else, including the default empty string, uses
            // LastDec. Every failure returns 0, which callers check for.
            decimal price;

            price = default;

            try
            {
                //httpメソッドはtask returnなのでここで呼び出し
                var res = pubApi.Ticker(initParam.TradePair);

                if (res.Result.Success == 1)
                {
                    if(side == OrderSide.BUY)
                    {
                        price = res.Result.Data.SellDec;
                    }else if(side == OrderSide.SELL)
                    {
                        price = res.Result.Data.BuyDec;
                    }else
                    {
                        price = res.Result.Data.LastDec;
                    }

                    Console.WriteLine("   LastPrice: " + price.ToString());
                }
                else
                {
                    ErrMsg = "getLastPrice Err! :" + res.Result.Data.ErrorCode.ToString() + ":" + ErrorReason.getErrorMsg(res.Result.Data.ErrorCode);
                    Console.WriteLine(ErrMsg);
                    AltObject.txtFileOut(logPath, ErrMsg);
                    price = default;
                }

            }
            catch (Exception e)
            {
                ErrMsg = "getLastPrice Err! :" + e.Message;
                Console.WriteLine(ErrMsg);
                AltObject.txtFileOut(logPath, ErrMsg);
                price = default;
            }

            return price;

        }




        /// <summary>
        /// 前注文情報設定
        /// </summary>
        /// <param name="side"></param>
        static void maeOrderSettings(string side)
        {
            //金額
            orderPrice = lastPrice + initParam.MaeSabun;

            // The entry price is the ticker price plus MaeSabun. With AMOUNT the quantity is
            // InitValue as given; otherwise InitValue is treated as money and divided by the
            // price. For example, 1000 + (-5) = 995 and 10000 / 995 ≈ 10.0502.
            if (initParam.BaseCurrOrAmount.ToLower() == OrderBaseCurrOrAmount.AMOUNT)
            {
                orderAmount = initParam.InitValue;
            }else
            {
                orderAmount = initParam.InitValue /  orderPrice;
            }

            // Rounds down to the pair's unit. Amounts outside the pair's minimum and maximum
            // become 0 here.
            orderAmount = chkRoundAmount(orderAmount);

            orderReq = new OrderReq();
            orderReq.Amount = orderAmount.ToString();
            orderReq.Pair = initParam.TradePair;
            orderReq.Price = orderPrice.ToString();
            orderReq.Side = side;
            orderReq.Type = OrderType.LIMIT;

            // Recorded after rounding, so the exit leg is sized from what the entry order actually
            // asked for, e.g. 995 × 10.0502.
            totalMoney = (orderPrice * orderAmount);

        }
        /// <summary>
        /// 発注
        /// </summary>
        /// <returns></returns>
        static string orderPost()
        {
            String orderId = "";

            string outStr = "";

            // The snapshot is taken before the call, so lastorder describes the request even when
            // posting fails; only a success adds the order id.
            lastorder = new LastCloseOrder();
            lastorder.Pair = orderReq.Pair;
            lastorder.Price = orderReq.Price;
            lastorder.Amount = orderReq.Amount;
            lastorder.Side = orderReq.Side;
            lastorder.Type = orderReq.Type;

            outStr = outStr + "Pair   : " + orderReq.Pair + Environment.NewLine
            + "Price  : " + orderReq.Price + Environment.NewLine
            + "Amount : " + orderReq.Amount + Environment.NewLine
            + "Side   : " + orderReq.Side + Environment.NewLine
            + "Type   : " + orderReq.Type + Environment.NewLine
            + " ------------------------------------------- " + Environment.NewLine;

            AltObject.txtFileOut(logPath, outStr);

            try
            {
                //発注
                var res = trdApi.PostOrder(orderReq).Result;

                if (res.Success == 1)
                {
                    // On success the id is returned as text and remainAmount is updated. On
                    // failure the returned id stays empty and remainAmount keeps its previous
                    // value.
                    orderId = res.Data.Order_id.ToString();
                    remainAmount = res.Data.DecRemaining_amount;

                    outStr = "Order ID :  " + res.Data.Order_id.ToString() + Environment.NewLine;
                    outStr = outStr + "remainAmount :  " + res.Data.Remaining_amount + Environment.NewLine;

                    AltObject.txtFileOut(logPath, outStr);
                    // The id is saved to disk right after posting, so a crash while waiting still
                    // leaves the order visible to the startup check.
                    lastorder.orderId = res.Data.Order_id;

                    //注文管理ファイル出力
                    orderNoFileOut(lastorder.orderId.ToString());

                }
                else
                {
                    outStr = "orderPost Err! Res :  " + res.Data.ErrorCode.ToString() + Environment.NewLine;

                    outStr = outStr + ErrorReason.getErrorMsg(res.Data.ErrorCode) + Environment.NewLine;

                    // Main compares this message with "trade temporarily unavailable." to decide
                    // between retrying and exiting.
                    resErrMsg = ErrorReason.getErrorMsg(res.Data.ErrorCode);
                    AltObject.txtFileOut(logPath, outStr);

                }
            }
            catch (Exception e)
            {
                ErrMsg = "orderPost Err! :" + e.Message;
                Console.WriteLine(ErrMsg);
                AltObject.txtFileOut(logPath, ErrMsg);
                orderId = string.Empty;
            }

            return orderId;

        }

        /// <summary>
        /// 注文取消
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        static int orderCancel(string orderID)
        {
            // Returns 0 when cancelled, 1 for exchange codes 50009 and 50010, and 99 for other
            // errors or a bad id. Results 0 and 1 clear the order-number file.
            int retCode = 0;
            CancelOrderReq req = new CancelOrderReq();

            req.Pair = initParam.TradePair;
            try
            {
                // An id that cannot be parsed can never be looked up, so the file is cleared here,
                // unlike other failures.
                req.OrderId = long.Parse(orderID);
            }
            catch (Exception ex)
            {
                ErrMsg = "orderCancel Err! :" + ex.Message;
                Console.WriteLine(ErrMsg);
                AltObject.txtFileOut(logPath, ErrMsg);
                orderNoFileOut(string.Empty);
                return 99;
            }

            try
            {
                //取消
                var res = trdApi.PostCancelOrder(req).Result;

                if (res.Success == 1)
                {
                    retCode = 0;

                }else if(res.Success == 0)
                {
                    // These two codes mean the order can no longer be cancelled, usually because
                    // it already completed; the caller re-checks its status.
                    if (res.Data.ErrorCode == 50009 || res.Data.ErrorCode == 50010)
                    {
                        //50009 指定されたアクションは現在の注文状態で実行できません
                        //50010 完了した注文はキャンセルできません。
                        retCode = 1;
                    }
                    else
                    {
                        //その他のエラー→取消失敗
                        retCode = 99;
                    }
                }
              

            }
            catch (Exception e)
            {
                ErrMsg = "orderCancel Err! :" + e.Message;
                Console.WriteLine(ErrMsg);
                AltObject.txtFileOut(logPath, ErrMsg);
                retCode = 99;
            }

            //取消失敗の注文は次回起動で確認するため残す
            if (retCode != 99)
            {
                // A 99 keeps the saved id so the next start re-checks that order before trading.
                orderNoFileOut(string.Empty);
            }

            return retCode;
        }


        /// <summary>
        /// 後注文情報セット
        /// </summary>
        /// <param name="side"></param>
        static void atoOrderSettings(string side)
        {
            // Exit price = previous orderPrice + AtoSabun, e.g. an entry at 995 with AtoSabun 10
            // gives 1005.
            orderPrice = orderPrice + initParam.AtoSabun;

            //金額
            if (initParam.FixBaseCurrOrAmount.ToLower() == OrderBaseCurrOrAmount.AMOUNT)
            {
                orderAmount = initParam.InitValue;

            }
            else
            {
                // In money mode the exit quantity is the entry's money value at the exit price,
                // e.g. totalMoney 10000 / 1005 ≈ 9.9502 before rounding.
                orderAmount = totalMoney / orderPrice;
            }

            orderAmount = chkRoundAmount(orderAmount);

            orderReq = new OrderReq();
            orderReq.Amount = orderAmount.ToString();
            orderReq.Pair = initParam.TradePair;
            orderReq.Price = orderPrice.ToString();
            orderReq.Side = side;
            orderReq.Type = OrderType.LIMIT;

        }

        /// <summary>
        /// 数量丸め
        /// </summary>
        /// <param name="amount"></param>
        /// <returns></returns>
        static decimal chkRoundAmount(decimal amount)
        {
            decimal ret;

            ret = 0;
            // Amounts outside the pair's range come back as 0 and only ErrMsg records why. In
            // range, the amount is rounded down (not to nearest) through double to the number of
            // decimals GetScale reports for ItemUnitMin.
            if (amount < pairs.CurrencyPairs[initParam.TradePair].ItemUnitMin)
            {
                ErrMsg = initParam.TradePair + "の数量最小値は" + pairs.CurrencyPairs[initParam.TradePair].ItemUnitMin.ToString();
                ret = 0;
            }
            else if (amount > pairs.CurrencyPairs[initParam.TradePair].ItemUnitMax)
            {
                ErrMsg = initParam.TradePair + "の数量最大値は" + pairs.CurrencyPairs[initParam.TradePair].ItemUnitMax.ToString();
                ret = 0;
            }
            else
            {
                ret = (decimal)AltObject.ToRoundDown((double)amount, AltObject.GetScale(pairs.CurrencyPairs[initParam.TradePair].ItemUnitMin.ToString()));
            }

            return ret;
        }


        /// <summary>
        /// 金額丸め
        /// </summary>
        /// <param name="price"></param>
        /// <returns></returns>
        static decimal chkRoundPrice(decimal price)
        {
            decimal ret;
            ret = 0;
            // Works like chkRoundAmount but for prices: below AuxUnitMin gives 0, otherwise the
            // price is rounded down to AuxUnitMin's scale. There is no upper bound check.
            if (price < pairs.CurrencyPairs[initParam.TradePair].AuxUnitMin)
            {
                ErrMsg = initParam.TradePair + "の価格最小値は" + pairs.CurrencyPairs[initParam.TradePair].AuxUnitMin.ToString();
                ret = 0;
            }
            else
            {
                ret = (decimal)AltObject.ToRoundDown((double)price, AltObject.GetScale(pairs.CurrencyPairs[initParam.TradePair].AuxUnitMin));
            }

            return ret;
        }


        /// <summary>
        /// 注文完了出力
        /// </summary>
        static void writeLastOrder()
        {
            try
            {
                // Deleting first and then appending leaves only the latest closed order in the
                // file.
                deleteLastOrder();

                //発注結果取得
                string json = JsonConvert.SerializeObject(lastorder);
                // Shift_JIS only resolves because Main registers CodePagesEncodingProvider at
                // startup. Any I/O or encoding failure is silently ignored.
                System.Text.Encoding enc = System.Text.Encoding.GetEncoding("Shift_JIS");

                System.IO.File.AppendAllText(lastCloseOrderFilePath, json, enc);
            }
            catch
            {

            }

        }

        /// <summary>
        /// 注文完了削除
        /// </summary>
        static void deleteLastOrder()
        {
            try
            {
                // A missing file or a delete failure is ignored, so writeLastOrder still tries to
                // write.
                System.IO.File.Delete(lastCloseOrderFilePath);
            }
            catch
            {

            }

        }

        /// <summary>
        /// 注文番号ファイル出力
        /// </summary>
        /// <param name="orderNo"></param>
        /// <returns></returns>
        static int orderNoFileOut(string orderNo)
        {
            try
            {
                System.Text.Encoding enc = System.Text.Encoding.GetEncoding("Shift_JIS");
                // Overwrites the whole file with just the id and no newline, so orderNoFileRead
                // gets back exactly this text. An empty string marks "no open order".
                System.IO.File.WriteAllText(orderNoFileName, orderNo, enc);
            }
            catch
            {

            }
            return 0;

        }

        /// <summary>
        /// 注文番号ファイル読込
        /// </summary>
        /// <returns></returns>
        static string orderNoFileRead()
        {
            string orderId = "";
            try
            {
                System.IO.StreamReader st = new System.IO.StreamReader(orderNoFileName, System.Text.Encoding.GetEncoding("shift_jis"));
                // The whole file is the id. A missing or unreadable file yields "", which Main
                // treats as no saved order.
                orderId = st.ReadToEnd();
                st.Close();

            }
            catch
            {
                orderId = "";
            }

            return orderId;

        }

        /// <summary>
        /// 初期パラメータ読込
        /// </summary>
        /// <returns></returns>
        static bool readInitParams()
        {
            string json = "";
            initParam = new InitParam();

            try
            {
                // Reads the relative InitParam.json as Shift_JIS. Any read or JSON error makes
                // Main exit with 99 before anything else is set up.
                System.IO.StreamReader st = new System.IO.StreamReader(initParamsPath, System.Text.Encoding.GetEncoding("shift_jis"));
                json = st.ReadToEnd();
                st.Close();

                initParam = JsonConvert.DeserializeObject<InitParam>(json);

            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
