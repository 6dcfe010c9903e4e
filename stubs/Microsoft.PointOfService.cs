// Stand-in for Microsoft POS for .NET's Microsoft.PointOfService assembly, which no package registry serves.
// Written from its callers in this project: only the members the shims, their tests and the example use.
using System;
using System.Collections.Generic;

namespace Microsoft.PointOfService
{
    /// <summary>
    /// This stub has only four members, numbered 0 to 3 by default, unlike the library's ErrorCode,
    /// which has more members, among them Success, and numbers them after the OPOS result codes.
    /// </summary>
    public enum ErrorCode { Closed, NotClaimed, Disabled, Illegal }

    public class PosControlException : Exception
    {
        public PosControlException(string message, ErrorCode errorCode) : base(message)
        {
            ErrorCode = errorCode;
        }

        public ErrorCode ErrorCode { get; }
    }

    public struct DirectIOData
    {
        public DirectIOData(int data, object obj)
        {
            Data = data;
            Object = obj;
        }

        public int Data { get; }
        public object Object { get; }
    }

    public enum CompareFirmwareResult { Older = 1, Same = 2, Newer = 3, Different = 4, Unknown = 5 }

    public enum StatisticCategories { All, Manufacturer, Universal }

    public class Statistic
    {
        public Statistic(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; }
    }

    public enum CashCountType { Bill, Coin }

    public struct CashCount
    {
        public CashCount(CashCountType type, int nominalValue, int count)
        {
            Type = type;
            NominalValue = nominalValue;
            Count = count;
        }

        public CashCountType Type { get; }
        public int NominalValue { get; }
        public int Count { get; }
    }

    public struct CashCounts
    {
        public CashCounts(CashCount[] counts, bool discrepancy)
        {
            Counts = counts;
            Discrepancy = discrepancy;
        }

        public CashCount[] Counts { get; }
        public bool Discrepancy { get; }
    }
}

namespace Microsoft.PointOfService.BasicServiceObjects
{
    /// <summary>
    /// What the four device classes share: the state an application sets, and the members the concrete service object answers.
    /// </summary>
    public abstract class PosCommonBasic
    {
        private bool open, claimed, enabled;

        public void Open()
        {
            open = true;
        }

        /// <summary>
        /// Ignores timeout and never checks for another claimant, unlike the library's Claim, which
        /// waits up to timeout milliseconds for exclusive access and throws if it is not granted.
        /// </summary>
        public void Claim(int timeout)
        {
            VerifyState(false, false);
            claimed = true;
        }

        public bool DeviceEnabled
        {
            get { return enabled; }
            set
            {
                VerifyState(true, false);
                enabled = value;
            }
        }

        protected void VerifyState(bool mustBeClaimed, bool mustBeEnabled)
        {
            if (!open)
                throw new PosControlException("The device is not open.", ErrorCode.Closed);
            if (mustBeClaimed && !claimed)
                throw new PosControlException("The device is not claimed.", ErrorCode.NotClaimed);
            if (mustBeEnabled && !enabled)
                throw new PosControlException("The device is not enabled.", ErrorCode.Disabled);
        }

        public abstract bool CapStatisticsReporting { get; }
        public abstract bool CapUpdateStatistics { get; }
        public abstract bool CapCompareFirmwareVersion { get; }

        public abstract DirectIOData DirectIO(int command, int data, object obj);
        public abstract CompareFirmwareResult CompareFirmwareVersion(string firmwareFileName);
        public abstract void ResetStatistic(string statistic);
        public abstract void ResetStatistics();
        public abstract void ResetStatistics(StatisticCategories statistics);
        public abstract void ResetStatistics(string[] statistics);
        public abstract string RetrieveStatistic(string statistic);
        public abstract string RetrieveStatistics();
        public abstract string RetrieveStatistics(StatisticCategories statistics);
        public abstract string RetrieveStatistics(string[] statistics);
        public abstract void UpdateStatistic(string name, object value);
        public abstract void UpdateStatistics(Statistic[] statistics);
        public abstract void UpdateStatistics(StatisticCategories statistics, object value);
    }

    public abstract class CoinAcceptorBasic : PosCommonBasic
    {
        public abstract CashCounts ReadCashCounts();
        public abstract void AdjustCashCounts(IEnumerable<CashCount> cashCounts);
    }

    public abstract class CoinDispenserBasic : PosCommonBasic
    {
        public abstract CashCounts ReadCashCounts();
        public abstract void AdjustCashCounts(IEnumerable<CashCount> cashCounts);
    }

    public abstract class ImageScannerBasic : PosCommonBasic
    {
    }

    public abstract class PointCardRWBasic : PosCommonBasic
    {
    }
}
