/*
 * Adapts the POS for .NET coin acceptor base class to a lower-level, string-based interface. Each
 * public override is sealed. Most of them first check state and capabilities, then flatten their
 * typed arguments into a single string or ref values and pass them to one of the protected
 * abstract methods that a concrete service object implements. Statistics requests travel as
 * comma-joined names, where "" means all and "M_" or "U_" selects a category. Statistic updates
 * travel as "name=value" pairs. Cash counts travel as "coins;bills", where each side is a comma
 * list of "nominal:count" items; AdjustCashCounts writes this format and ReadCashCounts parses it
 * back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.PointOfService;
using Microsoft.PointOfService.BasicServiceObjects;

namespace Opos.PointOfService.BasicShimServiceObjects
{
    public abstract partial class CoinAcceptorShimBasic : CoinAcceptorBasic
    {
        /// <summary>
        /// The command, data and object arrive by reference. The public DirectIO returns whatever
        /// the implementation leaves in data and obj.
        /// </summary>
        protected abstract void DirectIO(int command, ref int data, ref object obj);
        /// <summary>
        /// The implementation sets cashCounts to the "coins;bills" string that ReadCashCounts
        /// parses, and sets the discrepancy flag. Leaving cashCounts null or empty yields a result
        /// with no entries.
        /// </summary>
        protected abstract void ReadCashCounts(ref string cashCounts, ref bool discrepancy);
        /// <summary>
        /// Receives "" for all statistics, "M_" or "U_" for a category, or a comma-joined list of
        /// names. The public overloads have already run their state and capability checks.
        /// </summary>
        protected abstract void ResetStatistics(string statistics);
        /// <summary>
        /// The string is both request and reply. It arrives as "", "M_", "U_" or comma-joined
        /// names, and whatever it holds on return is handed straight back to the caller.
        /// </summary>
        protected abstract void RetrieveStatistics(ref string statistics);
        /// <summary>
        /// Receives comma-joined "name=value" pairs, or "=value", "M_=value" or "U_=value" when a
        /// whole category is set at once.
        /// </summary>
        protected abstract void UpdateStatistics(String statistics);
        /// <summary>
        /// Receives the string built by the public AdjustCashCounts, for example "10:3,25:4;100:2".
        /// </summary>
        protected abstract void AdjustCashCounts(string cashCounts);

        #region Override Methods

        /// <summary>
        /// Compares firmware version.
        /// </summary>
        public override sealed CompareFirmwareResult CompareFirmwareVersion(string firmwareFileName)
        {
            // Starts at 0 and stays 0 if the protected overload never assigns it. Whatever integer
            // it ends up holding is cast directly to CompareFirmwareResult.
            int result = 0;
            CompareFirmwareVersion(firmwareFileName, ref result);
            return (CompareFirmwareResult)result;
        }

        /// <summary>
        /// Compares firmware version; a service object overrides this to set the result.
        /// </summary>
        protected virtual void CompareFirmwareVersion(string firmwareFileName, ref int result)
        {
            // The state check runs before the capability check. An override that calls base
            // therefore gets both checks, and throws Illegal when CapCompareFirmwareVersion is
            // false.
            VerifyState(true, true);
            if (!CapCompareFirmwareVersion)
                throw new PosControlException("The device does not support the requested functionality.", ErrorCode.Illegal);
        }

        /// <summary>
        /// Invokes and retrieves specific information or processing methods.
        /// </summary>
        public override sealed DirectIOData DirectIO(int command, int data, object obj)
        {
            // No state or capability check happens here. The ref parameters let the implementation
            // replace data and obj, which are then packed into DirectIOData.
            DirectIO(command, ref data, ref obj);
            return new DirectIOData(data, obj);
        }

        /// <summary>
        /// Reads the number of coins in each coin type and stores it in the CashCounts compound property.
        /// </summary>
        public override sealed CashCounts ReadCashCounts()
        {
            string cashCounts = null;
            bool discrepancy = false;
            ReadCashCounts(ref cashCounts, ref discrepancy);
            // Null and empty both mean no counts, but the returned CashCounts still carries the
            // discrepancy flag the implementation set.
            if (cashCounts == null || cashCounts.Length == 0)
                return new CashCounts(new CashCount[0], discrepancy);
            ArrayList cashCountsList = new ArrayList();
            // Segment 0 holds coins and segment 1 holds bills. A string that splits into more than
            // two segments skips the loop entirely and returns no entries, only the discrepancy
            // flag.
            string[] cashCountType = cashCounts.Split(new char[] { ';' });
            if (cashCountType.Length <= 2)
            {
                for (int i = 0; i < cashCountType.Length; i++)
                {
                    // An empty coin segment is skipped. For example, ";100:2" splits into "" and
                    // "100:2", so bills-only data still arrives at index 1 and is typed as Bill.
                    if (cashCountType[i] != null && cashCountType[i].Length != 0)
                    {
                        string[] cashCountDetail = cashCountType[i].Split(new char[] { ',' });
                        for (int j = 0; j < cashCountDetail.Length; j++)
                        {
                            if (cashCountDetail[j] != null && cashCountDetail[j].Length != 0)
                            {
                                // Each comma item is split on ':'. Items that do not give exactly
                                // two parts, such as "10" or "10:3:1", are dropped without error.
                                string[] cashCount = cashCountDetail[j].Split(new char[] { ':' });
                                if (cashCount.Length == 2)
                                    cashCountsList.Add(new CashCount((i == 0) ? CashCountType.Coin : CashCountType.Bill, int.Parse(cashCount[0]), int.Parse(cashCount[1])));
                            }
                        }
                    }
                }
            }
            // Copies the untyped ArrayList into the array that CashCounts takes. Order follows the
            // input string.
            CashCount[] cashCountArray = new CashCount[cashCountsList.Count];
            for (int ct = 0; ct < cashCountsList.Count; ct++)
            {
                cashCountArray[ct] = (CashCount)cashCountsList[ct];
            }
            return new CashCounts(cashCountArray, discrepancy);
        }

        /// <summary>
        /// Resets the value of the specified statistic.
        /// </summary>
        /// <seealso cref="CapStatisticsReporting"/>
        /// <seealso cref="CapUpdateStatistics"/>
        public override sealed void ResetStatistic(string statistic)
        {
            // The order of checks decides which error the caller sees: state first, then
            // statistics support, then update support, then the argument.
            VerifyState(true, true);
            if (!CapStatisticsReporting)
                throw new PosControlException("The device does not support statistics.", ErrorCode.Illegal);
            if (!CapUpdateStatistics)
                throw new PosControlException("The device does not support updating statistics.", ErrorCode.Illegal);
            // Only null is rejected. An empty name passes through as "", the same value the
            // parameterless ResetStatistics sends to reset everything.
            if (statistic == null)
                throw new PosControlException("An invalid parameter value was specified.", ErrorCode.Illegal);
            ResetStatistics(statistic);
        }

        /// <summary>
        /// Resets all statistics.
        /// </summary>
        /// <seealso cref="CapStatisticsReporting"/>
        /// <seealso cref="CapUpdateStatistics"/>
        public override sealed void ResetStatistics()
        {
            VerifyState(true, true);
            if (!CapStatisticsReporting)
                throw new PosControlException("The device does not support statistics.", ErrorCode.Illegal);
            if (!CapUpdateStatistics)
                throw new PosControlException("The device does not support updating statistics.", ErrorCode.Illegal);
            // The empty string is the all-statistics request for the protected method.
            this.ResetStatistics("");
        }

        /// <summary>
        /// Resets the statistics of the specified categories.
        /// </summary>
        /// <seealso cref="CapStatisticsReporting"/>
        /// <seealso cref="CapUpdateStatistics"/>
        public override sealed void ResetStatistics(StatisticCategories statistics)
        {
            VerifyState(true, true);
            if (!CapStatisticsReporting)
                throw new PosControlException("The device does not support statistics.", ErrorCode.Illegal);
            if (!CapUpdateStatistics)
                throw new PosControlException("The device does not support updating statistics.", ErrorCode.Illegal);
            string categoryString = "";
            // Maps the category to a name prefix: All to "", Manufacturer to "M_", Universal to
            // "U_". Any other numeric value of the enum is rejected.
            switch (statistics)
            {
                case StatisticCategories.All:
                    categoryString = "";
                    break;
                case StatisticCategories.Manufacturer:
                    categoryString = "M_";
                    break;
                case StatisticCategories.Universal:
                    categoryString = "U_";
                    break;
                default:
                    throw new PosControlException("An invalid parameter value was specified.", ErrorCode.Illegal);
            }
            ResetStatistics(categoryString);
        }

        /// <summary>
        /// Resets the statistics for the specified names.
        /// </summary>
        /// <seealso cref="CapStatisticsReporting"/>
        /// <seealso cref="CapUpdateStatistics"/>
        public override sealed void ResetStatistics(string[] statistics)
        {
            VerifyState(true, true);
            if (!CapStatisticsReporting)
                throw new PosControlException("The device does not support statistics.", ErrorCode.Illegal);
            if (!CapUpdateStatistics)
                throw new PosControlException("The device does not support updating statistics.", ErrorCode.Illegal);
            // An empty array is rejected, so this overload never sends the all-statistics ""
            // request.
            if (statistics == null || statistics.Length == 0)
                throw new PosControlException("An invalid parameter value was specified.", ErrorCode.Illegal);
            // Null elements are refused because string.Join writes them as empty entries; {"A",
            // null} would otherwise become "A,".
            if (Array.IndexOf(statistics, null) != -1)
                throw new PosControlException("An invalid parameter value was specified.", ErrorCode.Illegal);
            string statisticString = string.Join(",", statistics);
            ResetStatistics(statisticString);
        }

        /// <summary>
        /// Retrieves the named statistic.
        /// </summary>
        /// <seealso cref="CapStatisticsReporting"/>
        public override sealed string RetrieveStatistic(string statistic)
        {
            VerifyState(true, true);
            if (!CapStatisticsReporting)
                throw new PosControlException("The device does not support statistics.", ErrorCode.Illegal);
            // Null is rejected, but an empty name reaches RetrieveStatistics as "" and so asks for
            // all statistics.
            if (statistic == null)
                throw new PosControlException("An invalid parameter value was specified.", ErrorCode.Illegal);
            // The argument variable is overwritten with the reply, which is returned unchanged.
            RetrieveStatistics(ref statistic);
            return statistic;
        }

        /// <summary>
        /// Retrieves all statistics.
        /// </summary>
        /// <returns>Current value for the requested statistics.</returns>
        /// <seealso cref="CapStatisticsReporting"/>
        public override sealed string RetrieveStatistics()
        {
            VerifyState(true, true);
            if (!CapStatisticsReporting)
                throw new PosControlException("The device does not support statistics.", ErrorCode.Illegal);
            string statistic = "";
            RetrieveStatistics(ref statistic);
            return statistic;
        }

        /// <summary>
        /// Retrieves all statistics for the specified categories.
        /// </summary>
        /// <returns>Current value for the requested statistics.</returns>
        /// <seealso cref="CapStatisticsReporting"/>
        public override sealed string RetrieveStatistics(StatisticCategories statistics)
        {
            VerifyState(true, true);
            if (!CapStatisticsReporting)
                throw new PosControlException("The device does not support statistics.", ErrorCode.Illegal);
            string categoryString = "";
            switch (statistics)
            {
                case StatisticCategories.All:
                    categoryString = "";
                    break;
                case StatisticCategories.Manufacturer:
                    categoryString = "M_";
                    break;
                case StatisticCategories.Universal:
                    categoryString = "U_";
                    break;
                default:
                    throw new PosControlException("An invalid parameter value was specified.", ErrorCode.Illegal);
            }
            // The prefix variable receives the reply, so the caller gets the implementation's data
            // rather than "M_" or "U_", unless the implementation leaves it as is.
            RetrieveStatistics(ref categoryString);
            return categoryString;
        }

        /// <summary>
        /// Retrieves the statistics for the specified names.
        /// </summary>
        /// <seealso cref="CapStatisticsReporting"/>
        public override sealed string RetrieveStatistics(string[] statistics)
        {
            VerifyState(true, true);
            if (!CapStatisticsReporting)
                throw new PosControlException("The device does not support statistics.", ErrorCode.Illegal);
            if (statistics == null || statistics.Length == 0)
                throw new PosControlException("An invalid parameter value was specified.", ErrorCode.Illegal);
            if (Array.IndexOf(statistics, null) != -1)
                throw new PosControlException("An invalid parameter value was specified.", ErrorCode.Illegal);
            string statisticString = string.Join(",", statistics);
            // The joined names go in, and the reply comes back in the same variable.
            RetrieveStatistics(ref statisticString);
            return statisticString;
        }

        /// <summary>
        /// Updates the statistics.
        /// </summary>
        /// <seealso cref="CapStatisticsReporting"/>
        /// <seealso cref="CapUpdateStatistics"/>
        public override sealed void UpdateStatistic(string name, object value)
        {
            VerifyState(true, true);
            if (!CapStatisticsReporting)
                throw new PosControlException("The device does not support statistics.", ErrorCode.Illegal);
            if (!CapUpdateStatistics)
                throw new PosControlException("The device does not support updating statistics.", ErrorCode.Illegal);
            // Both the name and the value are required. The value is formatted with ToString, so
            // value 5 under name "A" is sent as "A=5".
            if (name == null || value == null)
                throw new PosControlException("An invalid parameter value was specified.", ErrorCode.Illegal);
            string statistic = name + "=" + value.ToString();
            UpdateStatistics(statistic);
        }

        /// <summary>
        /// Updates the specified statistics with the specified values.
        /// </summary>
        /// <seealso cref="CapStatisticsReporting"/>
        /// <seealso cref="CapUpdateStatistics"/>
        public override sealed void UpdateStatistics(Statistic[] statistics)
        {
            VerifyState(true, true);
            if (!CapStatisticsReporting)
                throw new PosControlException("The device does not support statistics.", ErrorCode.Illegal);
            if (!CapUpdateStatistics)
                throw new PosControlException("The device does not support updating statistics.", ErrorCode.Illegal);
            if (statistics == null || statistics.Length == 0)
                throw new PosControlException("An invalid parameter value was specified.", ErrorCode.Illegal);
            // Pairs are built in input order. The first null statistic, name or value throws
            // before UpdateStatistics is reached, so nothing is sent for that call. Example:
            // (A,1),(B,2) becomes "A=1,B=2".
            string[] statisticArray = new string[statistics.Length];
            int i = 0;
            foreach (Statistic statistic in statistics)
            {
                if (statistic == null || statistic.Name == null || statistic.Value == null)
                    throw new PosControlException("An invalid parameter value was specified.", ErrorCode.Illegal);
                statisticArray[i++] = statistic.Name + "=" + statistic.Value.ToString();
            }
            string statisticsString = string.Join(",", statisticArray);
            UpdateStatistics(statisticsString);
        }

        /// <summary>
        /// Updates the statistics.
        /// </summary>
        /// <param name="statistics"></param>
        /// <seealso cref="CapStatisticsReporting"/>
        /// <seealso cref="CapUpdateStatistics"/>
        public override sealed void UpdateStatistics(StatisticCategories statistics, object value)
        {
            VerifyState(true, true);
            if (!CapStatisticsReporting)
                throw new PosControlException("The device does not support statistics.", ErrorCode.Illegal);
            if (!CapUpdateStatistics)
                throw new PosControlException("The device does not support updating statistics.", ErrorCode.Illegal);
            string categoryString = "";
            // These prefixes already end in '='. Updating Manufacturer statistics with 0 sends
            // "M_=0", and All with 0 sends "=0".
            switch (statistics)
            {
                case StatisticCategories.All:
                    categoryString = "=";
                    break;
                case StatisticCategories.Manufacturer:
                    categoryString = "M_=";
                    break;
                case StatisticCategories.Universal:
                    categoryString = "U_=";
                    break;
                default:
                    throw new PosControlException("An invalid parameter value was specified.", ErrorCode.Illegal);
            }
            // The value is checked after the category, so an invalid category is reported first.
            if (value == null)
                throw new PosControlException("An invalid parameter value was specified.", ErrorCode.Illegal);
            categoryString += value.ToString();
            UpdateStatistics(categoryString);
        }

        /// <summary>
        /// Updates the count of each coin in each CashCounts type based on the specified CashCounts.
        /// </summary>
        public override sealed void AdjustCashCounts(IEnumerable<CashCount> CashCounts)
        {
            VerifyState(true, true);
            // Only a null sequence is refused. An empty sequence is allowed and sends "".
            if (CashCounts == null)
                throw new PosControlException("An invalid parameter value was specified.", ErrorCode.Illegal);
            IEnumerator<CashCount> ct = CashCounts.GetEnumerator();
            string cashCoin = "";
            string cashBill = "";
            CashCount ccount = new CashCount();
            // Walks the sequence once, appending coins and bills to separate comma lists of
            // NominalValue:Count. Entries of any other type are left out.
            while (ct.MoveNext())
            {
                ccount = ct.Current;
                if (ccount.Type == CashCountType.Coin)
                {
                    // A comma goes only between items, so the first coin or bill has none in front
                    // of it.
                    if (cashCoin.Length != 0)
                        cashCoin += ",";
                    cashCoin += ccount.NominalValue.ToString();
                    cashCoin += ":";
                    cashCoin += ccount.Count.ToString();
                }
                else if (ccount.Type == CashCountType.Bill)
                {
                    if (cashBill.Length != 0)
                        cashBill += ",";
                    cashBill += ccount.NominalValue.ToString();
                    cashBill += ":";
                    cashBill += ccount.Count.ToString();
                }
            }
            // The ';' is added only when there are bills. Coins alone give "10:3", bills alone
            // give ";100:2", which ReadCashCounts still reads back as a Bill, and no counts give
            // "".
            if (cashBill.Length != 0)
                cashBill = ";" + cashBill;
            AdjustCashCounts(cashCoin + cashBill);
        }

        #endregion
    }
}
