/*
 * Compares the change in value across successive time windows with Threshold. It needs the same
 * sign and at least the same size.
 */
using System;
using Torrozo.Core.RT.Log;
using EPInterface.Datas;

namespace EPCommon.Model.Policy
{
    public class Gradient : IPolicy
    {
        public long TimeWindow { get; set; }
        public double Threshold { get; set; }

        double _lastValue = 0;
        long _startTime = 0;

        public Gradient()
        {

        }

        public void Reset()
        {
            _lastValue = 0;
            _startTime = 0;
        }
        public bool Calc(double value, long time, OnNotify notify)
        {
            if (_startTime == 0)
            {
                _lastValue = value;
                _startTime = time;
            }

            // Calc returns false until a window ends. A window closes on the first sample at least
            // TimeWindow after its start, and that sample starts the next window.
            if (time - _startTime < TimeWindow)
                return false;

            // Both k and t divide by TimeWindow rather than by the true elapsed time, so the test
            // compares the raw change with Threshold. With Threshold -50, a fall from 300 to 240
            // gives -60 and passes. A Threshold of 0 counts as non-negative, so any non-negative
            // change passes.
            double k = (value - _lastValue) / (TimeWindow);
            _lastValue = value;
            _startTime = time;

            double t = Threshold / (TimeWindow);

            if ((t >= 0 && k >= 0) || (t < 0 && k < 0))
            {
                return Math.Abs(k) >= Math.Abs(t);
            }

            return false;
        }
    }
}
