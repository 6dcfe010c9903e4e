/*
 * Gives each of the four shims a test subclass that forwards its protected overrides to one shared
 * Recorder, so a test can set the device's answers and read back what the shim handed on.
 * Capabilities are read from the Recorder's flags on each access, so a test may change them
 * between calls. Reset, update and adjust overrides append their string to Handed in call order,
 * while retrieve, read and DirectIO answer through ref arguments. Only the two coin classes
 * forward cash counts.
 */
using System.Collections.Generic;
using Opos.PointOfService.BasicShimServiceObjects;

namespace Opos.PointOfService.BasicShimServiceObjects.Tests
{
    /// <summary>
    /// The device behind a test service object: records what the shim hands it and answers what the test sets.
    /// </summary>
    public class Recorder
    {
        /// <summary>
        /// All capabilities start on; tests turn single flags off to check refusals.
        /// </summary>
        public bool Statistics = true, UpdateStatistics = true, CompareFirmware = true;
        /// <summary>
        /// Given back as the firmware result; it stays 0 unless a test sets it, and a test that
        /// sets 3 expects Newer.
        /// </summary>
        public int FirmwareResult;
        /// <summary>
        /// The cash-count string Read hands back; it stays null unless a test sets it.
        /// </summary>
        public string CashCounts;
        public bool Discrepancy;
        /// <summary>
        /// One log shared by reset, update and adjust, so a test compares the whole sequence of
        /// strings at once.
        /// </summary>
        public readonly List<string> Handed = new List<string>();

        public void DirectIO(int command, ref int data, ref object obj)
        {
            // Both outputs depend on the inputs: command 7 and data 4 give 47, and obj gives obj!,
            // which shows the shim passed the arguments on and returns what was written back.
            data = data * 10 + command;
            obj = obj + "!";
        }

        public void Retrieve(ref string statistics)
        {
            // The brackets make an empty request visible: an empty string comes back as [].
            statistics = "[" + statistics + "]";
        }

        public void Read(ref string cashCounts, ref bool discrepancy)
        {
            cashCounts = CashCounts;
            discrepancy = Discrepancy;
        }
    }

    public class TestCoinAcceptor : CoinAcceptorShimBasic
    {
        private readonly Recorder device;
        public TestCoinAcceptor(Recorder device) { this.device = device; }
        public override bool CapStatisticsReporting => device.Statistics;
        public override bool CapUpdateStatistics => device.UpdateStatistics;
        public override bool CapCompareFirmwareVersion => device.CompareFirmware;
        protected override void DirectIO(int command, ref int data, ref object obj) => device.DirectIO(command, ref data, ref obj);
        protected override void ResetStatistics(string statistics) => device.Handed.Add(statistics);
        protected override void RetrieveStatistics(ref string statistics) => device.Retrieve(ref statistics);
        protected override void UpdateStatistics(string statistics) => device.Handed.Add(statistics);
        protected override void ReadCashCounts(ref string cashCounts, ref bool discrepancy) => device.Read(ref cashCounts, ref discrepancy);
        protected override void AdjustCashCounts(string cashCounts) => device.Handed.Add(cashCounts);
        /// <summary>
        /// Runs the base override first, then overwrites result, so the Recorder's FirmwareResult
        /// is what reaches the shim.
        /// </summary>
        protected override void CompareFirmwareVersion(string firmwareFileName, ref int result)
        {
            base.CompareFirmwareVersion(firmwareFileName, ref result);
            result = device.FirmwareResult;
        }
    }

    /// <summary>
    /// Forwards the same way as TestCoinAcceptor, so the CoinShims theories run unchanged on both
    /// coin shims.
    /// </summary>
    public class TestCoinDispenser : CoinDispenserShimBasic
    {
        private readonly Recorder device;
        public TestCoinDispenser(Recorder device) { this.device = device; }
        public override bool CapStatisticsReporting => device.Statistics;
        public override bool CapUpdateStatistics => device.UpdateStatistics;
        public override bool CapCompareFirmwareVersion => device.CompareFirmware;
        protected override void DirectIO(int command, ref int data, ref object obj) => device.DirectIO(command, ref data, ref obj);
        protected override void ResetStatistics(string statistics) => device.Handed.Add(statistics);
        protected override void RetrieveStatistics(ref string statistics) => device.Retrieve(ref statistics);
        protected override void UpdateStatistics(string statistics) => device.Handed.Add(statistics);
        protected override void ReadCashCounts(ref string cashCounts, ref bool discrepancy) => device.Read(ref cashCounts, ref discrepancy);
        protected override void AdjustCashCounts(string cashCounts) => device.Handed.Add(cashCounts);
        protected override void CompareFirmwareVersion(string firmwareFileName, ref int result)
        {
            base.CompareFirmwareVersion(firmwareFileName, ref result);
            result = device.FirmwareResult;
        }
    }

    /// <summary>
    /// TestImageScanner and TestPointCardRW override no cash-count members, so they forward only
    /// DirectIO, statistics and firmware comparison.
    /// </summary>
    public class TestImageScanner : ImageScannerShimBasic
    {
        private readonly Recorder device;
        public TestImageScanner(Recorder device) { this.device = device; }
        public override bool CapStatisticsReporting => device.Statistics;
        public override bool CapUpdateStatistics => device.UpdateStatistics;
        public override bool CapCompareFirmwareVersion => device.CompareFirmware;
        protected override void DirectIO(int command, ref int data, ref object obj) => device.DirectIO(command, ref data, ref obj);
        protected override void ResetStatistics(string statistics) => device.Handed.Add(statistics);
        protected override void RetrieveStatistics(ref string statistics) => device.Retrieve(ref statistics);
        protected override void UpdateStatistics(string statistics) => device.Handed.Add(statistics);
        protected override void CompareFirmwareVersion(string firmwareFileName, ref int result)
        {
            base.CompareFirmwareVersion(firmwareFileName, ref result);
            result = device.FirmwareResult;
        }
    }

    public class TestPointCardRW : PointCardRWShimBasic
    {
        private readonly Recorder device;
        public TestPointCardRW(Recorder device) { this.device = device; }
        public override bool CapStatisticsReporting => device.Statistics;
        public override bool CapUpdateStatistics => device.UpdateStatistics;
        public override bool CapCompareFirmwareVersion => device.CompareFirmware;
        protected override void DirectIO(int command, ref int data, ref object obj) => device.DirectIO(command, ref data, ref obj);
        protected override void ResetStatistics(string statistics) => device.Handed.Add(statistics);
        protected override void RetrieveStatistics(ref string statistics) => device.Retrieve(ref statistics);
        protected override void UpdateStatistics(string statistics) => device.Handed.Add(statistics);
        protected override void CompareFirmwareVersion(string firmwareFileName, ref int result)
        {
            base.CompareFirmwareVersion(firmwareFileName, ref result);
            result = device.FirmwareResult;
        }
    }
}
