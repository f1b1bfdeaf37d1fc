/*
 * Runs ScriptModel directly on models built in code, each with one region R1 over 410 to 420 nm
 * and no delay. It feeds flat spectra through Monitor and reads results from events and from the
 * item's region and trend arrays. The tests cover IF/ELIF/ELSE sequences with variants, reporting
 * of invalid names and statements, the history functions Avg, Avg2 and Slope, and a
 * RegionDataItem's baseline and Reset.
 */
using System.Collections.Generic;
using System.Linq;
using EPCommon.Model;
using EPCommon.Model.Scripts;
using Xunit;

namespace EPCommon.Tests
{
    public class ScriptModelTests
    {
        private readonly List<InfoEventArgs> events = new List<InfoEventArgs>();

        private ScriptModel Start(ScriptModelDefine model)
        {
            var script = new ScriptModel(3, (sender, e) => events.Add(e));
            script.Start(1, model, Host.Waves());
            return script;
        }

        private static ScriptModelDefine Model(params Sequence[] sequences)
        {
            var model = new ScriptModelDefine();
            model.Param.DelayTime = 0;
            model.Regions.Add(new Region { Name = "R1", WaveMin = 410, WaveMax = 420, FilterTime = 0 });
            foreach (var sequence in sequences)
                model.Sequences.Add(sequence);
            return model;
        }

        [Fact]
        public void SequenceReachesEndPointOnTheBranchTheValuesSelect()
        {
            // With Limit at 500, the value 800 takes the IF branch and Hits becomes 1. Then 300
            // takes the ELIF branch and Hits becomes 11. Finally 50 falls to ELSE, where Hits ==
            // 11 sets EndPoint, so only the third sample captures.
            var model = Model(
                new Sequence { Type = SequenceType.IF, Content = "R1 > Limit" },
                new Sequence { Type = SequenceType.EQU, Content = "Hits = Hits + 1" },
                new Sequence { Type = SequenceType.ELIF, Content = "R1 > 100" },
                new Sequence { Type = SequenceType.EQU, Content = "Hits = Hits + 10" },
                new Sequence { Type = SequenceType.ELSE, Content = "EndPoint = Hits == 11" });
            model.Variants.Add(new Variant { Name = "Limit", InitValue = "500" });
            model.Variants.Add(new Variant { Name = "Hits", InitValue = "0" });
            var script = Start(model);

            var captures = new List<int>();
            foreach (var value in new[] { 800, 300, 50 })
            {
                // Tickets are 101, 201 and 301, computed from the capture count before each sample
                // is added.
                var item = Host.Item(value, 1 + 100 * (captures.Count + 1));
                script.Monitor(ref item);
                captures.Add(events.Count(e => e.Type == EndPointFlag.Capture));
            }

            Assert.DoesNotContain(events, e => e.Type == EndPointFlag.Error);
            Assert.Equal(new[] { 0, 0, 1 }, captures);
        }

        [Fact]
        public void BadNamesAndOrphanElseAreReportedNotThrown()
        {
            var model = Model();
            model.Regions.Add(new Region { Name = "" });
            model.Formulas.Add(new Formula { Name = "end", Expression = "R1" });
            Start(model);
            // Invalid names are reported as Out messages while Start returns normally.
            Assert.Contains(events, e => e.Type == EndPointFlag.Out && e.Info == "Error: Name of Region \"\" invalid!");
            Assert.Contains(events, e => e.Type == EndPointFlag.Out && e.Info == "Error: Name of Equation \"end\" invalid!");

            events.Clear();
            // An IF followed directly by ELSE, with no statement between them, is reported, and an
            // Error event then reads Not Ready.
            Start(Model(
                new Sequence { Type = SequenceType.IF, Content = "R1 > 0" },
                new Sequence { Type = SequenceType.ELSE, Content = "EndPoint = true" }));
            Assert.Contains(events, e => e.Type == EndPointFlag.Out && e.Info.StartsWith("Error: ELSE-Statement"));
            Assert.Contains(events, e => e.Type == EndPointFlag.Error && e.Info == "Error: Not Ready!");
        }

        [Fact]
        public void ScriptFunctionsReadTheRegionHistory()
        {
            var model = new ScriptModelDefine();
            model.Param.DelayTime = 0;
            // A FilterTime of 350 smooths R1 over recent samples; the values 100, 200, 400 and 800
            // arrive at tickets 101 to 401.
            model.Regions.Add(new Region { Name = "R1", WaveMin = 410, WaveMax = 420, FilterTime = 350 });
            model.Formulas.Add(new Formula { Name = "A", Expression = "Avg(\"R1\", 2)" });
            model.Formulas.Add(new Formula { Name = "B", Expression = "Avg2(\"R1\", 2)" });
            model.Formulas.Add(new Formula { Name = "S", Expression = "Slope(\"R1\", 150)" });
            var script = Start(model);

            var values = new[] { 100, 200, 400, 800 };
            var item = Host.Item();
            for (int k = 0; k < values.Length; k++)
            {
                item = Host.Item(values[k], 101 + 100 * k);
                script.Monitor(ref item);
            }

            Assert.DoesNotContain(events, e => e.Type == EndPointFlag.Error);
            // The filtered region value is the mean of the last three readings, 1400 / 3 ≈ 466.67.
            double filtered = (800 + 400 + 200) / 3.0;
            Assert.Equal(filtered, item.RegionData[0], 6);
            // Avg over 2 averages the current filtered value with the previous one, 300, giving
            // about 383.33.
            Assert.Equal((filtered + (400 + 200) / 2.0) / 2, item.TrendData[0], 6);
            // Avg2 over 2 averages the last two readings, 800 and 400, giving 600.
            Assert.Equal((800 + 400) / 2.0, item.TrendData[1], 6);
            // Slope compares the filtered value with 200, the reading at ticket 201, over 0.2 of
            // 1000 ticks, giving about 1333.33.
            Assert.Equal((filtered - 200) / 0.2, item.TrendData[2], 6);
        }

        [Fact]
        public void RegionItemIsComparedToItsBaselineAndMovedByReset()
        {
            var region = new RegionDataItem("R1", 410, 420, 0, Host.Waves(), null);
            var functor = new FunctionHelper();
            functor.Add(region.Name, region);
            var per = new List<double>();
            // Per over 2 stays 0 while its two-sample baseline forms, here the mean of 100 and
            // 300, which is 200; 150 then gives 150/200 − 1 = −0.25. After Reset the baseline is
            // rebuilt from 400 and 400, so 600 gives 0.5.
            foreach (var value in new[] { 100, 300, 150, 400, 400, 600 })
            {
                region.Calc(Host.Spectrum(value), 100 * per.Count);
                per.Add(functor.Per("R1", 2));
                if (per.Count == 3)
                    region.Reset();
            }
            Assert.Equal(new[] { 0, 0, -0.25, 0, 0, 0.5 }, per);

            // The new range, 100 to 150, lies below the first wavelength of 200, so no pixel falls
            // in it and Calc gives 0.
            region.Reset(100, 150, Host.Waves());
            Assert.Equal(0, region.Calc(Host.Spectrum(500), 0));
        }
    }
}
