/*
 * Tests the endpoint checkers built by CheckerFactory by feeding them value and ticket pairs and
 * checking whether the final Check call reports a trigger. Each case creates its own checker from
 * the shared factory singleton and collects emitted events in the test's own list.
 */
using System.Collections.Generic;
using System.Threading;
using EPCommon.Model;
using EPCommon.Model.Policy;
using Torrozo.Core.Util;
using Xunit;

namespace EPCommon.Tests
{
    public class AlgorithmTests
    {
        private readonly List<InfoEventArgs> events = new List<InfoEventArgs>();

        private IChecker Create(string type, double threshold, long window = 0, long validation = 0, double validationValue = 0)
        {
            // BandTime is fixed at 300 in every case; only the threshold, window and validation
            // settings vary.
            var item = new EndpointItem { Threshold = threshold, TimeWindow = window, BandTime = 300, ValidationTime = validation, ValidationValue = validationValue };
            var checker = Singleton<CheckerFactory>.Instance.Create(item, type);
            // Reset runs before the first sample so each checker starts from a clean state.
            checker.Reset();
            return checker;
        }

        private bool Feed(IChecker checker, params double[] series)
        {
            bool triggered = false;
            // Series are read as value, ticket pairs, so an odd-length array indexes past its end.
            for (int i = 0; i < series.Length; i += 2)
                triggered = checker.Check("EP1", series[i], (long)series[i + 1], 0, events.Add);
            // Only the result for the last sample is returned; a trigger on an earlier sample that
            // is not reported again at the end counts as false.
            return triggered;
        }

        /// <summary>
        /// Each algorithm has a passing and a failing series that differ only in later values. For
        /// example, ALG_RISE_VALUE with threshold 10 reports on a last value of 15 but not on 9,
        /// and ALG_FALL_PERCENT with 20 reports when 100 drops to 70 but not when it drops to 90.
        /// </summary>
        [Theory]
        [InlineData("ALG_RISE_VALUE", 10, 0, 0, new double[] { 5, 100, 15, 200 }, true)]
        [InlineData("ALG_RISE_VALUE", 10, 0, 0, new double[] { 5, 100, 9, 200 }, false)]
        [InlineData("ALG_FALL_VALUE", 10, 0, 0, new double[] { 15, 100, 5, 200 }, true)]
        [InlineData("ALG_FALL_VALUE", 10, 0, 0, new double[] { 15, 100, 11, 200 }, false)]
        [InlineData("ALG_FALL_PERCENT", 20, 300, 0, new double[] { 100, 100, 100, 200, 70, 300 }, true)]
        [InlineData("ALG_FALL_PERCENT", 20, 300, 0, new double[] { 100, 100, 100, 200, 90, 300 }, false)]
        [InlineData("ALG_RISE_PERCENT", 20, 300, 0, new double[] { 100, 100, 100, 200, 130, 300 }, true)]
        [InlineData("ALG_RISE_PERCENT", 20, 300, 0, new double[] { 100, 100, 100, 200, 110, 300 }, false)]
        [InlineData("ALG_MIN_FALL_PERCENT", 20, 1000, 0, new double[] { 100, 100, 80, 450, 70, 1000 }, true)]
        [InlineData("ALG_MIN_FALL_PERCENT", 20, 1000, 0, new double[] { 100, 100, 80, 450, 75, 1000 }, false)]
        [InlineData("ALG_MAX_FALL_PERCENT", 20, 1000, 0, new double[] { 100, 100, 80, 450, 75, 1000 }, true)]
        [InlineData("ALG_MAX_FALL_PERCENT", 20, 1000, 0, new double[] { 100, 100, 80, 450, 85, 1000 }, false)]
        [InlineData("ALG_MIN_RISE_PERCENT", 20, 1000, 0, new double[] { 100, 100, 120, 450, 125, 1000 }, true)]
        [InlineData("ALG_MIN_RISE_PERCENT", 20, 1000, 0, new double[] { 100, 100, 120, 450, 115, 1000 }, false)]
        [InlineData("ALG_MAX_RISE_PERCENT", 20, 1000, 0, new double[] { 100, 100, 120, 450, 135, 1000 }, true)]
        [InlineData("ALG_MAX_RISE_PERCENT", 20, 1000, 0, new double[] { 100, 100, 120, 450, 125, 1000 }, false)]
        [InlineData("ALG_RANGE_IN", 5, 300, 0, new double[] { 100, 100, 101, 200, 102, 300, 101, 450 }, true)]
        [InlineData("ALG_RANGE_IN", 5, 300, 0, new double[] { 100, 100, 110, 200, 120, 300, 130, 450 }, false)]
        [InlineData("ALG_GRADIENT", 10, 300, 0, new double[] { 100, 100, 115, 400 }, true)]
        [InlineData("ALG_GRADIENT", 10, 300, 0, new double[] { 100, 100, 85, 400 }, false)]
        [InlineData("ALG_PEAK", 50, 300, 300, new double[] { 60, 100, 70, 200, 80, 300, 90, 400, 100, 500, 90, 600, 80, 700, 70, 800 }, true)]
        [InlineData("ALG_PEAK", 50, 300, 300, new double[] { 60, 100, 80, 200, 60, 300, 55, 400, 52, 500, 51, 600, 51, 700 }, false)]
        [InlineData("ALG_VALLEY", 50, 300, 300, new double[] { 40, 100, 30, 200, 20, 300, 10, 400, 0, 500, 10, 600, 20, 700, 30, 800 }, true)]
        [InlineData("ALG_VALLEY", 50, 300, 300, new double[] { 40, 100, 20, 200, 40, 300, 45, 400, 48, 500, 49, 600, 49, 700 }, false)]
        public void AlgorithmTriggersOnItsSeriesOnly(string type, double threshold, long window, long validation, double[] series, bool triggers)
        {
            Assert.Equal(triggers, Feed(Create(type, threshold, window, validation), series));
        }

        [Fact]
        public void RiseFallAndFallRiseTellAPeakFromADip()
        {
            // The peak climbs from 60 to 100 and drops back to 70; the dip falls from 40 to 20 and
            // recovers to 30.
            var peak = new double[] { 60, 100, 80, 200, 100, 300, 90, 400, 70, 600 };
            var dip = new double[] { 40, 100, 30, 200, 20, 300, 25, 400, 30, 600 };

            Assert.True(Feed(Create("ALG_RISE_FALL", 50, 0, 200, 0.2), peak));
            Assert.False(Feed(Create("ALG_RISE_FALL", 50, 0, 200, 0.2), dip));
            Assert.True(Feed(Create("ALG_FALL_RISE", 50, 0, 200, 0.2), dip));
            Assert.False(Feed(Create("ALG_FALL_RISE", 50, 0, 200, 0.2), peak));
            // The same dip stops triggering once ValidationValue is raised from 0.2 to 0.6.
            Assert.False(Feed(Create("ALG_FALL_RISE", 50, 0, 200, 0.6), dip));
        }

        [Fact]
        public void ValueMustHoldForTheValidationTime()
        {
            var checker = Create("ALG_RISE_VALUE", 10, 0, 100);
            // A single value above the threshold is not enough until it has held for the
            // validation time of 100.
            Assert.False(Feed(checker, 15, 100));
            // Sleeping 150 ms lets more than the validation time pass in real time as well as in
            // tickets.
            Thread.Sleep(150);
            // Dropping to 5 in between breaks the hold, so reaching 15 again starts it over.
            Assert.False(Feed(checker, 5, 200, 15, 300));
            Thread.Sleep(150);
            Assert.True(Feed(checker, 15, 400));
            // Exactly one Check event is raised for the trigger.
            Assert.Single(events, e => e.Type == EndPointFlag.Check);
            // Once triggered, the checker still reports true after the value falls back below the
            // threshold.
            Assert.True(Feed(checker, 5, 500));
        }
    }
}
