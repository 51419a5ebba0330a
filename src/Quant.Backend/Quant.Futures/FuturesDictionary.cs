/*
 * Loads the futures contract list once through an asynchronous query and fills three shared static
 * lookups from it: every contract by its ID, the contracts whose name contains "股指", and those
 * same contracts grouped under the stock whose name is the part of the contract name before that
 * marker. InitFuturesInstruments blocks its caller until the query callback sets
 * InitInstrumentsCompleted, so the lookups are filled, or the query has failed, by the time it
 * returns. GetFlagAndDirection separately turns a trade-type code into an open/close flag and a
 * direction.
 */
using System;
using System.Collections.Generic;
using Quant.CTPTradeAdapter.Model;
using Quant.Common;
using Quant.Common.Models;
using Quant.Services;

namespace Quant.Futures
{
    public class FuturesDictionary
    {
        /// <summary>
        /// Shared between the query callback, which sets it, and the thread waiting in
        /// InitFuturesInstruments, which polls it.
        /// </summary>
        public static bool InitInstrumentsCompleted = false;
        /// <summary>
        /// Keyed by InstrumentID; a duplicate ID makes Add throw, which ends the load loop early,
        /// though the finally block still releases the wait.
        /// </summary>
        public static Dictionary<string, InstrumentInfo> FuturesInstrumentsDic = new Dictionary<string, InstrumentInfo>();
        public static List<InstrumentInfo> FutureIndexInstrumentsList = new List<InstrumentInfo>();
        public static Dictionary<StockInfoItem,List<InstrumentInfo>> StockFutureIndexDic = new Dictionary<StockInfoItem,List<InstrumentInfo>>(); 

        /// <summary>
        /// Returns at once if the dictionary already holds contracts. Otherwise it blocks the
        /// calling thread, polling once a second until the query callback has loaded the list or
        /// failed. The wait loop below never times out.
        /// </summary>
        public static void InitFuturesInstruments()
        {
            // A later call after a successful load does not query again; after a failed or empty
            // load the dictionary is still empty, so the next call queries once more.
            if (FuturesInstrumentsDic.Count > 0)
            {
                return;
            }
            // Reset before querying so the wait loop cannot see a true value left by an earlier
            // call and return before this query finishes.
            InitInstrumentsCompleted = false;
            FuturesManager.QueryInstrument(new DataListCallback<InstrumentInfo>(result =>
                {
                    try
                    {
                        if (result.IsSuccess)
                        {
                            foreach (var instrumentInfo in result.Result)
                            {
                                FuturesInstrumentsDic.Add(instrumentInfo.InstrumentID,instrumentInfo);
                                if (instrumentInfo.InstrumentName.Contains("股指"))
                                {
                                    // Keeps the list free of repeated entries for the same
                                    // contract object.
                                    if (!FutureIndexInstrumentsList.Contains(instrumentInfo))
                                    {
                                        FutureIndexInstrumentsList.Add(instrumentInfo);
                                    }
                                    // The stock name is the text before the first "股指", so a
                                    // contract name "X股指Y" is looked up as "X"; contracts whose
                                    // prefix matches no stock are left out of StockFutureIndexDic.
                                    var stockInfo = StockDictionary.GetStockByName(instrumentInfo.InstrumentName.Remove(instrumentInfo.InstrumentName.IndexOf("股指")));
                                    if (stockInfo != null)
                                    {
                                        // Several contracts on the same stock end up in one list
                                        // under that stock's key.
                                        if (StockFutureIndexDic.ContainsKey(stockInfo))
                                        {
                                            StockFutureIndexDic[stockInfo].Add(instrumentInfo);
                                        }
                                        else
                                        {
                                            StockFutureIndexDic.Add(stockInfo, new List<InstrumentInfo>());
                                            StockFutureIndexDic[stockInfo].Add(instrumentInfo);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Set also when the query fails or this callback throws; the wait loop
                        // below ends only when it is set.
                        InitInstrumentsCompleted = true;
                    }
                }), null);
            while(!InitInstrumentsCompleted)
                {//确保能够查询到信息后再继续执行主线程代码，否则UI线程可能会挂掉
                    System.Threading.Thread.Sleep(1000);
                }
        }

        /// <summary>
        /// Codes other than the four below leave both ref arguments exactly as the caller passed
        /// them, which is why they are ref and not out.
        /// </summary>
        public static void GetFlagAndDirection(string tradeType,ref OpenCloseFlag flag,ref DirectionType direction)
        {
            switch (tradeType)
            {
                case "400"://买开
                    flag = OpenCloseFlag.Open;
                    direction = DirectionType.Buy;
                    break;
                case "401"://卖平
                    flag = OpenCloseFlag.Close;
                    direction = DirectionType.Sell;
                    break;
                case "402"://卖开
                    flag = OpenCloseFlag.Open;
                    direction = DirectionType.Sell;
                    break;
                case "403"://买平
                    flag = OpenCloseFlag.Close;
                    direction = DirectionType.Buy;
                    break;
            }
        }
    }
}
