/*
 * Reports when the spread of recent values, max minus min over about TimeWindow, falls below
 * Threshold. Each sample goes into a MovingWindow, and the range is checked only once the window
 * has filled.
 */
using System;
using Torrozo.Core.RT.Log;
using Torrozo.Core.Util;
using EPInterface.Datas;

namespace EPCommon.Model.Policy
{
    public class RangeIn : IPolicy
    {
        public long TimeWindow { get; set; }
        public double Threshold { get; set; }
        private TickData _prevPoint = new TickData();
        private MovingWindow _mv = new MovingWindow();

        public RangeIn()
        {
        }

        public void Reset()
        {
            _mv.Reset();
            _prevPoint.Reset();
        }

        public bool Calc(double value, long time, OnNotify Notify)
        {
            _prevPoint.nTick = time;
            _prevPoint.dValue = value;

            // Update returns true only when it drops an old point. With TimeWindow 1000 and
            // samples every 250 ticks from 0, the first true comes at 1250, leaving the points
            // from 250 to 1250.
            if (_mv.Update(_prevPoint, time, TimeWindow))
            {
                // The window is never empty here, because Update has just added a point.
                double r = _mv.Diff();

                // The range is reported on every check, whether or not it passes.
                Notify.Invoke(new InfoEventArgs() { Type = EndPointFlag.Info, Info = $"Range {r.ToString("F2")} {time}." });

                if (r < Threshold)
                {
                    Notify.Invoke(new InfoEventArgs() { Type = EndPointFlag.Info, Info = "Range " + r.ToString("F2") + " over " + Threshold.ToString("F2") + "." });
                    return true;
                }
            }

            return false;
        }
    }
}
