/*
 * Adapts the Point Card reader/writer service object base to four abstract hooks that exchange
 * plain strings and ref parameters. Each public statistics override is sealed and follows one
 * sequence: VerifyState, capability checks, argument checks, encoding into a single string, then
 * one hook call. Statistics requests are sent as comma-joined names, comma-joined name=value
 * pairs, or a "", "M_" or "U_" category prefix, and retrieval reads the reply back from the same
 * ref string. Firmware comparison goes through a virtual overload whose base only validates.
 */
using System;
using Microsoft.PointOfService;
using Microsoft.PointOfService.BasicServiceObjects;

namespace Opos.PointOfService.BasicShimServiceObjects
{
    /// <summary>
    /// Derived classes supply the four hooks, and because the typed public overrides are sealed,
    /// they can change the device behaviour only through those hooks and the virtual firmware
    /// overload.
    /// </summary>
    public abstract class PointCardRWShimBasic : PointCardRWBasic
    {
        #region Abstract declarations
        /// <summary>
        /// data and obj are in/out, and their final values form the returned DirectIOData.
        /// </summary>
        protected abstract void DirectIO(int command, ref int data, ref object obj);

        /// <summary>
        /// The argument is "" to reset all, a category prefix, or a comma list of names.
        /// </summary>
        protected abstract void ResetStatistics(string statistics);

        /// <summary>
        /// Must replace the incoming request text with the reply text.
        /// </summary>
        protected abstract void RetrieveStatistics(ref string statistics);

        /// <summary>
        /// Receives one name=value pair, several pairs joined by commas, or a prefix ending in '='
        /// followed by one value.
        /// </summary>
        protected abstract void UpdateStatistics(string statistics);
        #endregion
        #region Constructor
        public PointCardRWShimBasic() { }
        #endregion 
        #region IPosDevice Members
        /// <summary>
        /// Turning data and obj into ref arguments lets the hook change them even though the public
        /// signature passes them by value.
        /// </summary>
        public sealed override DirectIOData DirectIO(int command, int data, object obj)
        {
            DirectIO(command, ref data, ref obj);
            return new DirectIOData(data, obj);
        }
        #endregion

        #region Statistics Members
        /// <summary>
        /// An empty name is not rejected and reaches the hook as "", the same string that resets
        /// all statistics.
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
            // All statistics are requested with the empty string.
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
            // Category to prefix: All is "", Manufacturer is "M_" and Universal is "U_"; any other
            // enum value throws.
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
            // The capability checks run before the array checks, so a device without update
            // support reports that before a null or empty array is reported.
            if (!CapUpdateStatistics)
            {
                throw new PosControlException("The device does not support updating statistics.",
                                                ErrorCode.Illegal);
            }
            if (statistics == null || statistics.Length == 0)
            {
                throw new PosControlException("An invalid parameter value was specified.", ErrorCode.Illegal);
            }
            // A null name is refused before joining because string.Join would otherwise emit an
            // empty slot, such as "A,,B".
            if (Array.IndexOf(statistics, null) != -1)
            {
                throw new PosControlException("An invalid parameter value was specified.", ErrorCode.Illegal);
            }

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
            // The reply overwrites the requested name in the ref argument, and that reply is what
            // gets returned.
            RetrieveStatistics(ref statistic);
            return statistic;
        }

        /// <summary>
        /// Only CapStatisticsReporting guards reading, and update support plays no part here.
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
            switch (statistics)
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

            // For example, {"A","B"} is requested as "A,B".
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
            // Example: name "X" with value 7 becomes "X=7" through value.ToString().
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
            foreach (Statistic stat in statistics)
            {
                // Every element is validated before the single hook call, so invalid input never
                // reaches the hook, even in part.
                if (stat == null || stat.Name == null || stat.Value == null)
                {
                    throw new PosControlException("An invalid parameter value was specified.", ErrorCode.Illegal);
                }
                statArray[index++] = stat.Name + "=" + stat.Value.ToString();
            }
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
            // Each prefix includes '=', so Universal with value 0 gives "U_=0".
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
            // The value is checked only after the category is accepted; both failures use
            // ErrorCode.Illegal.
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
            // result begins at 0 and is cast to CompareFirmwareResult after the virtual call, and
            // the base overload leaves it untouched.
            CompareFirmwareVersion(firmwareFileName, ref result);
            return (CompareFirmwareResult)result;
        }

        /// <summary>
        /// The state and capability checks live here, so an override that does not call base loses
        /// them.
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
    }
}
