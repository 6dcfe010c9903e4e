/*
 * Runs xUnit theories on the test service object of each of the four shims, and runs the
 * cash-count theories on the two coin shims only. Together they pin how a shim turns POS for .NET
 * calls into the string calls its subclass answers. Each test plays the application through Open,
 * then checks returned values or the strings the Recorder collected. Refusals are checked by the
 * ErrorCode of a PosControlException and, where it matters, by an empty Handed log.
 */
using System;
using System.Collections.Generic;
using Microsoft.PointOfService;
using Microsoft.PointOfService.BasicServiceObjects;
using Xunit;

namespace Opos.PointOfService.BasicShimServiceObjects.Tests
{
    public class ShimTests
    {
        /// <summary>
        /// Each theory fed from AllShims runs once per name; Open gives TestPointCardRW for any
        /// name other than the first three.
        /// </summary>
        public static TheoryData<string> AllShims = new TheoryData<string> { "CoinAcceptor", "CoinDispenser", "ImageScanner", "PointCardRW" };
        public static TheoryData<string> CoinShims = new TheoryData<string> { "CoinAcceptor", "CoinDispenser" };

        // Plays the POS application: open, claim and enable the service object.
        private static PosCommonBasic Open(string shim, Recorder device, bool enable = true)
        {
            PosCommonBasic so = shim switch
            {
                "CoinAcceptor" => new TestCoinAcceptor(device),
                "CoinDispenser" => new TestCoinDispenser(device),
                "ImageScanner" => new TestImageScanner(device),
                _ => new TestPointCardRW(device),
            };
            so.Open();
            so.Claim(0);
            so.DeviceEnabled = enable;
            return so;
        }

        /// <summary>
        /// Only the coin classes have cash-count members, so the object is tested for an acceptor
        /// and otherwise cast to a dispenser; any other shim would throw InvalidCastException, so
        /// these helpers serve only CoinShims.
        /// </summary>
        private static CashCounts ReadCashCounts(PosCommonBasic so) =>
            so is CoinAcceptorBasic acceptor ? acceptor.ReadCashCounts() : ((CoinDispenserBasic)so).ReadCashCounts();

        private static void AdjustCashCounts(PosCommonBasic so, IEnumerable<CashCount> counts)
        {
            if (so is CoinAcceptorBasic acceptor)
                acceptor.AdjustCashCounts(counts);
            else
                ((CoinDispenserBasic)so).AdjustCashCounts(counts);
        }

        /// <summary>
        /// Passes only when call throws exactly PosControlException, not a derived type, carrying
        /// the expected ErrorCode.
        /// </summary>
        private static void AssertError(ErrorCode expected, Action call) =>
            Assert.Equal(expected, Assert.Throws<PosControlException>(call).ErrorCode);

        [Theory, MemberData(nameof(AllShims))]
        public void DirectIOHandsOnItsArgumentsAndReturnsWhatTheServiceObjectLeft(string shim)
        {
            // Recorder.DirectIO writes data*10+command and appends '!' to obj: 4*10+7 gives 47, so
            // 47 and obj! prove the shim returns what the service object left in its ref
            // arguments.
            DirectIOData result = Open(shim, new Recorder()).DirectIO(7, 4, "obj");
            Assert.Equal(47, result.Data);
            Assert.Equal("obj!", result.Object);
        }

        [Theory, MemberData(nameof(AllShims))]
        public void RetrieveStatisticsAsksForTheRequestedNamesAndReturnsTheAnswer(string shim)
        {
            PosCommonBasic so = Open(shim, new Recorder());
            // Retrieve wraps its request in brackets, so each answer shows what the shim asked
            // for: the name, an empty string with no argument or All, M_ or U_ for a category, and
            // comma-joined names for an array.
            Assert.Equal(new[] { "[a]", "[]", "[]", "[M_]", "[U_]", "[a,b]" }, new[]
            {
                so.RetrieveStatistic("a"),
                so.RetrieveStatistics(),
                so.RetrieveStatistics(StatisticCategories.All),
                so.RetrieveStatistics(StatisticCategories.Manufacturer),
                so.RetrieveStatistics(StatisticCategories.Universal),
                so.RetrieveStatistics(new[] { "a", "b" }),
            });
        }

        [Theory, MemberData(nameof(AllShims))]
        public void ResetStatisticsHandsOnTheRequestedNames(string shim)
        {
            var device = new Recorder();
            PosCommonBasic so = Open(shim, device);
            so.ResetStatistic("a");
            so.ResetStatistics();
            so.ResetStatistics(StatisticCategories.All);
            so.ResetStatistics(StatisticCategories.Manufacturer);
            so.ResetStatistics(StatisticCategories.Universal);
            so.ResetStatistics(new[] { "a", "b" });
            Assert.Equal(new[] { "a", "", "", "M_", "U_", "a,b" }, device.Handed);
        }

        [Theory, MemberData(nameof(AllShims))]
        public void UpdateStatisticsHandsOnNameValuePairs(string shim)
        {
            var device = new Recorder();
            PosCommonBasic so = Open(shim, device);
            so.UpdateStatistic("a", 1);
            so.UpdateStatistics(new[] { new Statistic("a", 1), new Statistic("b", 2) });
            so.UpdateStatistics(StatisticCategories.All, 3);
            so.UpdateStatistics(StatisticCategories.Manufacturer, 4);
            so.UpdateStatistics(StatisticCategories.Universal, 5);
            // Uses the same request forms as the retrieve test, each name followed by '=' and the
            // value, so All gives =3 and an array gives comma-joined pairs.
            Assert.Equal(new[] { "a=1", "a=1,b=2", "=3", "M_=4", "U_=5" }, device.Handed);
        }

        [Theory, MemberData(nameof(AllShims))]
        public void CompareFirmwareVersionReturnsTheServiceObjectsResultWhenCapable(string shim)
        {
            // 3 is CompareFirmwareResult.Newer.
            var device = new Recorder { FirmwareResult = 3 };
            PosCommonBasic so = Open(shim, device);
            Assert.Equal(CompareFirmwareResult.Newer, so.CompareFirmwareVersion("firmware.bin"));
            // Turning the capability off on the same object must refuse the next call, so the
            // capability is checked per call.
            device.CompareFirmware = false;
            AssertError(ErrorCode.Illegal, () => so.CompareFirmwareVersion("firmware.bin"));
        }

        [Theory, MemberData(nameof(CoinShims))]
        public void ReadCashCountsParsesCoinsThenBills(string shim)
        {
            // Coins come before the semicolon and bills after it, each as value:count; the
            // discrepancy flag is passed through.
            var device = new Recorder { CashCounts = "10:5,25:4;100:2", Discrepancy = true };
            PosCommonBasic so = Open(shim, device);
            CashCounts counts = ReadCashCounts(so);
            Assert.Equal(new[]
            {
                new CashCount(CashCountType.Coin, 10, 5),
                new CashCount(CashCountType.Coin, 25, 4),
                new CashCount(CashCountType.Bill, 100, 2),
            }, counts.Counts);
            Assert.True(counts.Discrepancy);
            // An empty string gives no entries, not one empty entry.
            device.CashCounts = "";
            Assert.Empty(ReadCashCounts(so).Counts);
        }

        [Theory, MemberData(nameof(CoinShims))]
        public void AdjustCashCountsHandsOnCoinsThenBills(string shim)
        {
            var device = new Recorder();
            PosCommonBasic so = Open(shim, device);
            // Mixed input order must come out with coins grouped ahead of bills, as
            // 10:5,25:4;100:2, and as ;100:2 when there are no coins.
            AdjustCashCounts(so, new[]
            {
                new CashCount(CashCountType.Coin, 10, 5),
                new CashCount(CashCountType.Bill, 100, 2),
                new CashCount(CashCountType.Coin, 25, 4),
            });
            AdjustCashCounts(so, new[] { new CashCount(CashCountType.Bill, 100, 2) });
            Assert.Equal(new[] { "10:5,25:4;100:2", ";100:2" }, device.Handed);
            AssertError(ErrorCode.Illegal, () => AdjustCashCounts(so, null));
        }

        [Theory, MemberData(nameof(AllShims))]
        public void StatisticsNeedTheirCapabilities(string shim)
        {
            // Only CapUpdateStatistics is off at first: retrieving works while resetting and
            // updating fail; with CapStatisticsReporting off too, retrieving fails.
            var device = new Recorder { UpdateStatistics = false };
            PosCommonBasic so = Open(shim, device);
            Assert.Equal("[]", so.RetrieveStatistics());
            AssertError(ErrorCode.Illegal, () => so.ResetStatistics());
            AssertError(ErrorCode.Illegal, () => so.UpdateStatistic("a", 1));
            device.Statistics = false;
            AssertError(ErrorCode.Illegal, () => so.RetrieveStatistics(StatisticCategories.All));
            // No refused reset or update reached the device.
            Assert.Empty(device.Handed);
        }

        [Theory, MemberData(nameof(AllShims))]
        public void StatisticsRefuseMissingNamesAndValues(string shim)
        {
            var device = new Recorder();
            PosCommonBasic so = Open(shim, device);
            // Null names, an empty name array, a null in an array and null values all fail with
            // Illegal, and none is handed on.
            AssertError(ErrorCode.Illegal, () => so.RetrieveStatistic(null));
            AssertError(ErrorCode.Illegal, () => so.ResetStatistic(null));
            AssertError(ErrorCode.Illegal, () => so.RetrieveStatistics(new string[0]));
            AssertError(ErrorCode.Illegal, () => so.ResetStatistics(new[] { "a", null }));
            AssertError(ErrorCode.Illegal, () => so.UpdateStatistic(null, 1));
            AssertError(ErrorCode.Illegal, () => so.UpdateStatistic("a", null));
            AssertError(ErrorCode.Illegal, () => so.UpdateStatistics(new[] { new Statistic("a", null) }));
            AssertError(ErrorCode.Illegal, () => so.UpdateStatistics(StatisticCategories.Universal, null));
            Assert.Empty(device.Handed);
        }

        [Theory, MemberData(nameof(AllShims))]
        public void CallsNeedAnEnabledDevice(string shim)
        {
            // Open with enable false leaves the device open and claimed but not enabled.
            PosCommonBasic so = Open(shim, new Recorder(), enable: false);
            AssertError(ErrorCode.Disabled, () => so.RetrieveStatistics());
            AssertError(ErrorCode.Disabled, () => so.UpdateStatistic("a", 1));
            AssertError(ErrorCode.Disabled, () => so.CompareFirmwareVersion("firmware.bin"));
        }
    }
}
