/*
 * Pairs a sample coin dispenser service object, which keeps its cash counts in one string and its
 * statistics in a dictionary, with a Main that plays the application. Main opens, claims and
 * enables the dispenser, reads the counts, replaces them and reads them again. It then updates and
 * retrieves one statistic, reaching the overrides here only through the shim's public calls.
 */
using System;
using System.Collections.Generic;
using Microsoft.PointOfService;

namespace Opos.PointOfService.BasicShimServiceObjects.Example
{
    /// <summary>
    /// A service object writer's part: a coin dispenser that holds its device's cash counts as one OPOS string.
    /// </summary>
    public class SampleCoinDispenser : CoinDispenserShimBasic
    {
        /// <summary>
        /// Coin value:count entries joined by commas, then a semicolon, then bill entries, as in
        /// 10:5,25:4;100:2.
        /// </summary>
        private string cashCounts;
        private readonly Dictionary<string, string> statistics = new Dictionary<string, string>();

        public SampleCoinDispenser(string cashCounts) => this.cashCounts = cashCounts;

        public override bool CapStatisticsReporting => true;
        public override bool CapUpdateStatistics => true;
        public override bool CapCompareFirmwareVersion => true;

        /// <summary>
        /// Leaves data and obj as they came in, so DirectIO gives the application its own arguments
        /// back.
        /// </summary>
        protected override void DirectIO(int command, ref int data, ref object obj) { }

        protected override void ReadCashCounts(ref string cashCounts, ref bool discrepancy) => cashCounts = this.cashCounts;

        protected override void AdjustCashCounts(string cashCounts) => this.cashCounts = cashCounts;

        protected override void UpdateStatistics(string statistics)
        {
            // A later pair overwrites an earlier value for the same name; a pair without '='
            // throws IndexOutOfRangeException at nameValue[1].
            foreach (string pair in statistics.Split(','))
            {
                string[] nameValue = pair.Split('=');
                this.statistics[nameValue[0]] = nameValue[1];
            }
        }

        /// <summary>
        /// The requested names are ignored: every stored pair is answered, joined with commas, and
        /// an empty dictionary gives an empty string.
        /// </summary>
        protected override void RetrieveStatistics(ref string statistics)
        {
            var pairs = new List<string>();
            foreach (KeyValuePair<string, string> statistic in this.statistics)
                pairs.Add(statistic.Key + "=" + statistic.Value);
            statistics = string.Join(",", pairs);
        }

        protected override void ResetStatistics(string statistics) => this.statistics.Clear();
    }

    /// <summary>
    /// A POS application's part: it uses the service object through the POS for .NET calls only.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var dispenser = new SampleCoinDispenser(args.Length > 0 ? args[0] : "10:5,25:4;100:2");
            // The calls below fail with Disabled unless the device is enabled, so Open, Claim and
            // enabling must come first.
            dispenser.Open();
            dispenser.Claim(0);
            dispenser.DeviceEnabled = true;

            Console.WriteLine("Cash counts:");
            Print(dispenser.ReadCashCounts());

            // Coins are handed on ahead of the bill, as 10:8,50:2;100:1, so the second read lists
            // both coins and then the bill.
            dispenser.AdjustCashCounts(new[]
            {
                new CashCount(CashCountType.Coin, 10, 8),
                new CashCount(CashCountType.Coin, 50, 2),
                new CashCount(CashCountType.Bill, 100, 1),
            });
            Console.WriteLine("Adjusted cash counts:");
            Print(dispenser.ReadCashCounts());

            // Handed on as DispensedCoins=12, so the output is Statistics: DispensedCoins=12.
            dispenser.UpdateStatistic("DispensedCoins", 12);
            Console.WriteLine("Statistics: " + dispenser.RetrieveStatistics());
        }

        private static void Print(CashCounts counts)
        {
            foreach (CashCount count in counts.Counts)
                Console.WriteLine("  " + count.Type + " " + count.NominalValue + " x " + count.Count);
            Console.WriteLine("  Discrepancy: " + counts.Discrepancy);
        }
    }
}
