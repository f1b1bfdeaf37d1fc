/*
 * Checks EPDConverter in both directions. A built-in legacy config must give the expected regions,
 * formulas and parameters and run without errors. A one-band SLOPE config must capture, and a
 * two-column config must come back equal after Config2Model and Model2Config. Run feeds a
 * ScriptModel flat spectra that rise by a fixed step every 100 ticks.
 */
using System.Collections.Generic;
using System.Linq;
using EPCommon.Interface;
using EPCommon.Model;
using EPCommon.Model.Scripts;
using EPInterface.Data;
using EPInterface.Datas;
using Xunit;

namespace EPCommon.Tests
{
    public class ConverterTests
    {
        private readonly List<InfoEventArgs> events = new List<InfoEventArgs>();

        /// <summary>
        /// Sample k has value 100 + rise·k at ticket 100·k. The last item is returned so its region
        /// and trend values can be checked; a count of 0 gives an all-zero item.
        /// </summary>
        private RawDataItem Run(ScriptModelDefine model, int count, int rise)
        {
            var script = new ScriptModel(0, (sender, e) => events.Add(e));
            script.Start(0, model, Host.Waves());
            var item = Host.Item();
            for (int k = 1; k <= count; k++)
            {
                item = Host.Item(100 + rise * k, 100 * k);
                script.Monitor(ref item);
            }
            return item;
        }

        [Fact]
        public void LegacyTestConfigBecomesARunnableModel()
        {
            var model = EPDConverter.Test();

            Assert.Equal(new[] { "C1_A 296-300", "C1_B 395-401", "C1_C 494-502", "C1_D 593-603" },
                model.Regions.Select(r => $"{r.Name} {r.WaveMin}-{r.WaveMax}"));
            Assert.All(model.Regions, r => Assert.Equal(2000, r.FilterTime));
            // The three helper expressions come ahead of the main formula, which reaches them by
            // name through Slope calls carrying the column's time window of 2500.
            Assert.Equal(new[] { "C1_C", "C1_A/C1_B", "Slope(\"C1_S1\", 2500)^4 + Slope(\"C1_S0\", 2500)", "3*Slope(\"C1_S2\", 2500) + 2" },
                model.Formulas.Select(f => f.Expression));
            var formula = model.Formulas.Last();
            Assert.Equal(AlgorithmType.SLOPE, formula.AlgorithmType);
            var ep = formula.Endpoint;
            Assert.Equal((0.3, 3000L, 2000L, 25.0, 4000L, 2500L, 500L),
                (ep.Threshold, ep.FilterTime, ep.ValidationTime, ep.ValidationValue, ep.PostponeTime, ep.TimeWindow, ep.MinimalTime));
            Assert.Equal((5000, 100, 1000), (model.Param.DelayTime, model.Param.IntegrationTime, model.Param.NormalizeTime));
            // With a single column, the trigger sequence is just C1.Trigger.
            Assert.Equal("C1.Trigger", model.Sequences[0].Content);

            // 100 samples rising by 5 each must reach normalization and raise no error.
            Run(model, 100, 5);
            Assert.Contains(events, e => e.Type == EndPointFlag.Normalize);
            Assert.DoesNotContain(events, e => e.Type == EndPointFlag.Error);
        }

        [Fact]
        public void SlopeOfARisingBandReachesCapture()
        {
            // Band 500 with binning 10 becomes region C1_A from 495 to 505. SLOPE(A) becomes a
            // helper ahead of main formula C1, so C1's value is read from trend index 1.
            var config = new EPDConfig { nParameterCount = 1 };
            config.Columns[0] = new EPDColumn
            {
                algorithmType = AlgorithmType.ALG_RISE_VALUE,
                nCriteria = 50,
                nTimeWindow = 200,
                nWaveLength = new ushort[] { 500 },
                nBinning = new ushort[] { 10 },
                cFunc = "SLOPE(A)"
            };

            var item = Run(EPDConverter.Config2Model(config), 6, 10);

            // The value climbs 10 every 100 ticks, which the slope reports as 100 per 1000 ticks.
            Assert.Equal(100, item.TrendData[1], 9);
            Assert.Equal(400, Assert.Single(events, e => e.Type == EndPointFlag.Capture).Ticket);
        }

        [Fact]
        public void ModelGoesBackToTheLegacyConfig()
        {
            var config = new EPDConfig { nParameterCount = 2 };
            config.Columns[0] = new EPDColumn
            {
                nCCDExposureTime = 100, nDelayTime = 2000, nPreFilterTime = 1000, nPostFilterTime = 300,
                algorithmType = AlgorithmType.ALG_RISE_VALUE, nCriteria = 0.5, nValidationTime = 200, nValidationValue = 5,
                nPostponeTime = 400, nTimeWindow = 500, nMinimalTime = 50,
                nWaveLength = new ushort[] { 300, 400 }, nBinning = new ushort[] { 4, 5 }, cFunc = "2*SLOPE(SLOPE(A)/B) + 1"
            };
            config.Columns[1] = new EPDColumn
            {
                nCCDExposureTime = 100, nDelayTime = 2000, nPreFilterTime = 3000, nPostFilterTime = 600,
                algorithmType = AlgorithmType.ALG_FALL_PERCENT, nCriteria = 20, nValidationTime = 100, nValidationValue = 1,
                nPostponeTime = 0, nTimeWindow = 0, nMinimalTime = 10,
                nWaveLength = new ushort[] { 600 }, nBinning = new ushort[] { 10 }, cFunc = "A"
            };

            // Converting there and back must reproduce both columns field by field, including the
            // nested SLOPE text and the odd binning of 5.
            var back = EPDConverter.Model2Config(EPDConverter.Config2Model(config));
            Assert.Equal(2, back.nParameterCount);
            for (int i = 0; i < 2; i++)
                Assert.Equivalent(config.Columns[i], back.Columns[i], true);

            // An unbalanced SLOPE( is not turned into a helper call: the letter is still renamed
            // and the rest is kept as written.
            config.Columns[0].cFunc = "SLOPE(A";
            Assert.Equal("SLOPE(C1_A", EPDConverter.Config2Model(config).Formulas[0].Expression);
        }
    }
}
