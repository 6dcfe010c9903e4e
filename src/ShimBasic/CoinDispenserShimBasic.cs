/*
 * Adapts the Coin Dispenser service object base to a narrower set of abstract hooks that take flat
 * strings and ref parameters, so a subclass only has to move text to and from a device. Each
 * public statistics override is sealed: it runs VerifyState, checks the capability flags,
 * validates the arguments, encodes the request into one string and calls the matching protected
 * abstract method. Statistics requests become comma-joined names, comma-joined name=value pairs,
 * or the category prefixes "", "M_" or "U_". Cash counts travel as a coins section and a bills
 * section split by ';', each a comma list of nominal:count pairs, parsed on read and built on
 * adjust.
 */
namespace Opos.PointOfService.BasicShimServiceObjects
{
    using System;
    using Microsoft.PointOfService;
    using Microsoft.PointOfService.BasicServiceObjects;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Subclasses implement the six abstract hooks below and never see the typed arguments, only
    /// the strings that the sealed overrides build.
    /// </summary>
    public abstract class CoinDispenserShimBasic : CoinDispenserBasic
    {
        #region Abstract declarations
        /// <summary>
        /// Receives data and obj by reference, and whatever the implementation leaves in them is
        /// what the sealed DirectIO returns.
        /// </summary>
        protected abstract void DirectIO(int command, ref int data, ref object obj);

        /// <summary>
        /// Gets "" for all statistics, "M_" or "U_" for a category, or a comma-separated list of
        /// names.
        /// </summary>
        protected abstract void ResetStatistics(string statistics);

        /// <summary>
        /// Called with the request text in statistics and must overwrite it with the result text,
        /// which the public retrieve methods return unchanged.
        /// </summary>
        protected abstract void RetrieveStatistics(ref string statistics);

        /// <summary>
        /// Gets name=value pairs joined by commas, or a category prefix followed by '=' and one
        /// value, e.g. "U_=0".
        /// </summary>
        protected abstract void UpdateStatistics(string statistics);

        /// <summary>
        /// Must set cashCounts to the coins;bills text that ReadCashCounts() parses, and may set
        /// discrepancy; null or empty text yields an empty result.
        /// </summary>
        protected abstract void ReadCashCounts(ref string cashCounts, ref bool discrepancy);

        /// <summary>
        /// Gets the text built by AdjustCashCounts: coin pairs, then ';' and bill pairs when any
        /// bills exist.
        /// </summary>
        protected abstract void AdjustCashCounts(string cashCounts);
        #endregion
        #region Constructor
        public CoinDispenserShimBasic() { }
        #endregion
        #region IPosDevice Members
        /// <summary>
        /// The by-value parameters act as locals that the hook may change, and their values after
        /// the call are wrapped in the result.
        /// </summary>
        public sealed override DirectIOData DirectIO(int command, int data, object obj)
        {
            DirectIO(command, ref data, ref obj);
            return new DirectIOData(data, obj);
        }
        #endregion

        #region Statistics Members
        /// <summary>
        /// Checks run in a fixed order: state, statistics support, update support, then the
        /// argument. An empty name is not rejected and reaches the hook as "", the same string that
        /// a reset of all sends.
        /// </summary>
        public sealed override void ResetStatistic(string statistic)
        {
            VerifyState(true, true);
            if (!CapStatisticsReporting)
            {
                throw new PosControlException("The device does not support statistics.", ErrorCode.Illegal);
            }
            if (!CapUpdateStatistics)
            {
                throw new PosControlException("The device does not support updating statistics.",
                                                ErrorCode.Illegal);
            }
            if (statistic == null)
            {
                throw new PosControlException("An invalid parameter value was specified.", ErrorCode.Illegal);
            }
            ResetStatistics(statistic);
        }

        /// <summary>
        /// Resetting everything is encoded as the empty string, the same value that
        /// StatisticCategories.All produces below.
        /// </summary>
        public sealed override void ResetStatistics()
        {
            VerifyState(true, true);
            if (!CapStatisticsReporting)
            {
                throw new PosControlException("The device does not support statistics.", ErrorCode.Illegal);
            }
            if (!CapUpdateStatistics)
            {
                throw new PosControlException("The device does not support updating statistics.",
                                                ErrorCode.Illegal);
            }
            ResetStatistics("");
        }

        public sealed override void ResetStatistics(StatisticCategories statistics)
        {
            VerifyState(true, true);
            if (!CapStatisticsReporting)
            {
                throw new PosControlException("The device does not support statistics.", ErrorCode.Illegal);
            }
            if (!CapUpdateStatistics)
            {
                throw new PosControlException("The device does not support updating statistics.",
                                                ErrorCode.Illegal);
            }
            string temp = "";
            // Maps the category to the prefix sent to the hook, and any value outside the three
            // named members, such as an integer cast to the enum, is rejected.
            switch(statistics)    
            {    
               case StatisticCategories.All:
                    temp = "";
                    break;            
               case StatisticCategories.Manufacturer:
                    temp = "M_";
                    break;            
               case StatisticCategories.Universal:
                    temp = "U_";
                    break;        
               default:       
                    throw new PosControlException("An invalid parameter value was specified.", ErrorCode.Illegal);    
            }
            ResetStatistics(temp);
        }

        public sealed override void ResetStatistics(string[] statistics)
        {
            VerifyState(true, true);
			if (!CapStatisticsReporting)
            {
                throw new PosControlException("The device does not support statistics.", ErrorCode.Illegal);
            }
			if (!CapUpdateStatistics)
			{
				throw new PosControlException("The device does not support updating statistics.",
												ErrorCode.Illegal);
			}
			if (statistics == null || statistics.Length == 0)
			{
				throw new PosControlException("An invalid parameter value was specified.", ErrorCode.Illegal);
			}
			// A null element is rejected up front because string.Join would render it as an empty
			// item, so {"A", null} would reach the hook as "A," with a blank name.
			if (Array.IndexOf(statistics, null) != -1)
			{
				throw new PosControlException("An invalid parameter value was specified.", ErrorCode.Illegal);
			}

            // Example: {"A","B"} becomes "A,B".
            string temp = string.Join(",", statistics);
            ResetStatistics(temp);
        }

        public sealed override string RetrieveStatistic(string statistic)
        {
            VerifyState(true, true);
            if (!CapStatisticsReporting)
            {
                throw new PosControlException("The device does not support statistics.", ErrorCode.Illegal);
            }
			if (statistic == null)
			{
                throw new PosControlException("An invalid parameter value was specified.", ErrorCode.Illegal);
			}
            // The requested name goes in through the same variable that carries the answer back,
            // so the return value is whatever text the hook stored there.
            RetrieveStatistics(ref statistic);
            return statistic;
        }

        /// <summary>
        /// Reading needs only CapStatisticsReporting; none of the retrieve overloads consults
        /// CapUpdateStatistics.
        /// </summary>
        public sealed override string RetrieveStatistics()
        {
            VerifyState(true, true);
            if (!CapStatisticsReporting)
            {
                throw new PosControlException("The device does not support statistics.", ErrorCode.Illegal);
            }            
			string temp = "";
			RetrieveStatistics(ref temp);
			return temp;
		}

        public sealed override string RetrieveStatistics(StatisticCategories statistics)
        {
            VerifyState(true, true);
            if (!CapStatisticsReporting)
            {
                throw new PosControlException("The device does not support statistics.", ErrorCode.Illegal);
            }
            string temp = "";
            switch(statistics)    
            {    
               case StatisticCategories.All:
                    temp = "";
                    break;            
               case StatisticCategories.Manufacturer:
                    temp = "M_";
                    break;            
               case StatisticCategories.Universal:
                    temp = "U_";
                    break;        
               default:       
                    throw new PosControlException("An invalid parameter value was specified.", ErrorCode.Illegal);    
            }
            RetrieveStatistics(ref temp);
            return temp;
        }

        public sealed override string RetrieveStatistics(string[] statistics)
        {
            VerifyState(true, true);
			if (!CapStatisticsReporting)
            {
                throw new PosControlException("The device does not support statistics.", ErrorCode.Illegal);
            }
			if (statistics == null || statistics.Length == 0)
			{
				throw new PosControlException("An invalid parameter value was specified.", ErrorCode.Illegal);
			}
			if (Array.IndexOf(statistics, null) != -1)
			{
                throw new PosControlException("An invalid parameter value was specified.", ErrorCode.Illegal);
			}

            string temp = string.Join(",", statistics);
			RetrieveStatistics(ref temp);
            return temp;
        }

        public sealed override void UpdateStatistic(string name, object value)
        {
            VerifyState(true, true);
            if (!CapStatisticsReporting)
            {
                throw new PosControlException("The device does not support statistics.", ErrorCode.Illegal);
            }
            if (!CapUpdateStatistics)
            {
                throw new PosControlException("The device does not support updating statistics.",
                                                ErrorCode.Illegal);
            }
            if (name == null || value == null)
            {
                throw new PosControlException("An invalid parameter value was specified.", ErrorCode.Illegal);
            }
            // Builds a single pair from the value's ToString(); e.g. name "X" and value 3 give
            // "X=3".
            string temp = name + "=" + value.ToString();
            UpdateStatistics(temp);
        }

        public sealed override void UpdateStatistics(Statistic[] statistics)
        {
            VerifyState(true, true);
            if (!CapStatisticsReporting)
            {
                throw new PosControlException("The device does not support statistics.", ErrorCode.Illegal);
            }
            if (!CapUpdateStatistics)
            {
                throw new PosControlException("The device does not support updating statistics.",
                                                ErrorCode.Illegal);
            }
            if (statistics == null || statistics.Length == 0)
            {
                throw new PosControlException("An invalid parameter value was specified.", ErrorCode.Illegal);
            }

            string[] statArray = new string[statistics.Length];
            int index = 0;
            foreach(Statistic stat in statistics)
            {
                // A null entry, name or value throws from inside the loop before the hook is
                // called, so an array that is only partly valid sends nothing.
                if(stat == null || stat.Name == null || stat.Value == null)
                {
                    throw new PosControlException("An invalid parameter value was specified.", ErrorCode.Illegal);
                }
                statArray[index++] = stat.Name + "=" + stat.Value.ToString();
            }
            // Example: entries (A, 1) and (B, 2) yield "A=1,B=2".
            string temp = string.Join(",", statArray);
            UpdateStatistics(temp);
        }

        public sealed override void UpdateStatistics(StatisticCategories statistics, object value)
        {
            VerifyState(true, true);
            if (!CapStatisticsReporting)
            {
                throw new PosControlException("The device does not support statistics.", ErrorCode.Illegal);
            }
            if (!CapUpdateStatistics)
            {
                throw new PosControlException("The device does not support updating statistics.",
                                                ErrorCode.Illegal);
            }
            string temp = "";
            // Each prefix here already ends in '=', so the value follows directly: Manufacturer
            // with 0 gives "M_=0" and All gives "=0".
            switch (statistics)
            {
                case StatisticCategories.All:
                    temp = "=";
                    break;
                case StatisticCategories.Manufacturer:
                    temp = "M_=";
                    break;
                case StatisticCategories.Universal:
                    temp = "U_=";
                    break;
                default:
                    throw new PosControlException("An invalid parameter value was specified.", ErrorCode.Illegal);
            }
            // Checked after the category, so an invalid category is reported before a null value;
            // both cases raise ErrorCode.Illegal.
            if (value == null)
            {
                throw new PosControlException("An invalid parameter value was specified.", ErrorCode.Illegal);
            }
            temp += value.ToString();
            UpdateStatistics(temp);
        } 
        #endregion
        #region CompareFirmwareVersion Implementation
        public sealed override CompareFirmwareResult CompareFirmwareVersion(string firmwareFileName)
        {
            int result = 0;
            // result starts at 0, and whatever the virtual overload leaves in it is cast to
            // CompareFirmwareResult; the base overload only validates and never writes result.
            CompareFirmwareVersion(firmwareFileName, ref result);
            return (CompareFirmwareResult)result;
        }

        /// <summary>
        /// An override that does not call this base also skips its state and capability checks.
        /// </summary>
        protected virtual void CompareFirmwareVersion(string firmwareFileName, ref int result)
        {
            VerifyState(true, true);
            if (!CapCompareFirmwareVersion)
            {
                throw new PosControlException("The device does not support the requested functionality.",
                                                ErrorCode.Illegal);
            }
        }
        #endregion

        #region CoinDispenser Implementation
        public sealed override CashCounts ReadCashCounts()
        {
            string cashCounts = null;
            bool   discrepancy = false;
            ReadCashCounts(ref cashCounts, ref discrepancy);

            // Null and empty text both give an empty array that still carries the discrepancy flag
            // reported by the hook.
            if (cashCounts == null || cashCounts.Length == 0 )
            {
                return new CashCounts( new CashCount[0], discrepancy);    
            }

            ArrayList tmpCashCounts = new ArrayList();

            // Format is 4:10,3:10,2:10,1:10;4:20,3:20,2:20
            string[] strType = cashCounts.Split( new char[] {';'});
            // Text with three or more ';' sections is not parsed at all and yields an empty array
            // with the discrepancy flag.
            if (strType.Length <= 2 )                            // only bills and coins are allowed
            {
                for( int i=0; i<strType.Length; i++ )            // for bills and coins
                {
                    if (strType[i] != null && strType[i].Length > 0 )
                    {
                        string [] strNominals = strType[i].Split( new char[] {','}); 

                        for( int j=0; j<strNominals.Length; j++ )  // for each nominal
                        {
                            if (strNominals[j] != null && strNominals[j].Length > 0 )
                            {
                                string [] strDetails = strNominals[j].Split( new char[] {':'});
                                // A pair without exactly one ':', such as "5" or "5:1:2", is
                                // skipped silently, and so are empty items from doubled or
                                // trailing commas.
                                if ( strDetails.Length == 2 )     // assume no more than 2
                                {
                                    // Section 0 holds coins and section 1 bills; the first number
                                    // is the nominal value and the second the count. Trace:
                                    // "5:10,10:4;100:2" gives coin 5 x10, coin 10 x4 and bill 100
                                    // x2. Int32.Parse throws FormatException on a non-numeric
                                    // part.
                                    CashCount cashCount = new CashCount( (i == 0) ? CashCountType.Coin : 
                                                                                    CashCountType.Bill,
                                                                         Int32.Parse( strDetails[0] ),
                                                                         Int32.Parse( strDetails[1] ) );
                                    tmpCashCounts.Add( cashCount );
                                }
                            }
                        }
                    }
                }
            }

            // Copies the untyped list into the typed array that the CashCounts constructor takes,
            // keeping the parse order.
            CashCount[] retCashCounts = new CashCount[tmpCashCounts.Count];
            for( int i=0; i<tmpCashCounts.Count; i++ )
            {
                retCashCounts[i] = (CashCount)tmpCashCounts[i];
            }

            return new CashCounts( retCashCounts, discrepancy);
        }

        public sealed override void AdjustCashCounts(IEnumerable<CashCount> CashCounts)
        {
            VerifyState(true, true);
            // Null is rejected, but an empty sequence is allowed and sends the empty string to the
            // hook.
            if (CashCounts == null)
            {
                throw new PosControlException("An invalid parameter value was specified.", ErrorCode.Illegal);
            }
            IEnumerator<CashCount>  e = CashCounts.GetEnumerator();

            string cashCountsCoins = "";
            string cashCountsBills = "";
            CashCount cashCount = new CashCount();
            while( e.MoveNext() )
            {
               cashCount = e.Current;

               // Counts whose type is neither Coin nor Bill are dropped without error.
               if ( cashCount.Type == CashCountType.Coin )
               {
                   // Format is 4:10,3:20,2:20,1:10
                   if( cashCountsCoins.Length > 0 )
                   {
                       cashCountsCoins += ",";
                   }
                   cashCountsCoins += cashCount.NominalValue.ToString();
                   cashCountsCoins += ":";
                   cashCountsCoins += cashCount.Count.ToString();
               }
               else if ( cashCount.Type == CashCountType.Bill )
               {
                   // Format is 4:10,3:20,2:20,1:10
                   if( cashCountsBills.Length > 0 )
                   {
                       cashCountsBills += ",";
                   }
                   cashCountsBills += cashCount.NominalValue.ToString();
                   cashCountsBills += ":";
                   cashCountsBills += cashCount.Count.ToString();
               }
            }
            // The ';' is added only when bills exist. Coins only give "5:10", bills only give
            // ";100:2" with an empty coin section, and both give "5:10;100:2", which
            // ReadCashCounts() reads back into the same counts.
            if ( cashCountsBills.Length > 0 )
            {
                cashCountsBills = ";" + cashCountsBills;
            }
            AdjustCashCounts(cashCountsCoins + cashCountsBills );
        }
        #endregion

    }
}
