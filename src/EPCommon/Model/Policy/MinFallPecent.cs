/*
 * Flags a drop below a reference, the lowest band average seen before TimeWindow elapses.
 * CalcRefValue builds that reference from bands BandTime long. Later samples are compared with it,
 * and the notice, sent when the trigger's output is set, also gives the elapsed time.
 */
using System;
using Torrozo.Core.RT.Log;
using Torrozo.Core.Util;
using EPInterface.Datas;

namespace EPCommon.Model.Policy
{
    public class MinFallPecent : IPolicy
    {
        public long TimeWindow { get; set; }
        public double Threshold { get; set; }
        public long BandTime { get; set; }
        private int _count = 0;
        private double _total = 0;
        private long _startTime = 0;
        private double _refValue = 0;
        R_TRIG _trigEvent = new R_TRIG();

        public MinFallPecent()
        {
        }

        public void Reset()
        {
            _count = 0;
            _total = 0;
            _startTime = 0;
            _refValue = 0;
            _trigEvent.RST = true;
        }

        public bool Calc(double value, long time, OnNotify Notify)
        {
            // A TimeWindow of 0 keeps every sample in the reference phase, so no fall is ever
            // reported.
            if (time < TimeWindow || 0 == TimeWindow)
            {
                CalcRefValue(value, time, Notify);
                return false;
            }

            if (value < _refValue)
            {
                // Percent fall below the reference, tested strictly against Threshold. A reference
                // of 200 and a value of 150 give 25.
                double percent = Math.Abs((value - _refValue) / _refValue) * 100;
                _trigEvent.CLK = percent > Threshold;
                if (_trigEvent.CLK)
                {
                    if (_trigEvent.Q)
                    {
                        Notify.Invoke(new InfoEventArgs() { Type = EndPointFlag.Info, Info = $"MinFallPecent {percent.ToString("F1")} over {Threshold} at {time} elapsed.Ref is {_refValue.ToString("F1")}, valuse is {value.ToString("F1")}" });
                    }
                    return true;
                }
                else
                {
                    // Re-arms the trigger once the fall is back within Threshold. Values at or
                    // above the reference leave the trigger untouched.
                    _trigEvent.RST = true;
                }
            }
            return false;
        }

        /// <summary>
        /// The first sample seeds the reference. A band closes on the first sample at least
        /// BandTime after its start, and the reference then becomes the smaller of itself and the
        /// band average: values 10, 14 and 18 give min(10, 14) = 10.
        /// </summary>
        private bool CalcRefValue(double value, long time, OnNotify Notify)
        {
            _total += value;
            _count++;
            double average = _total / _count;
            if (_startTime == 0)
            {
                _startTime = time;
                if (_refValue == 0)
                    _refValue = average;
            }
            else
            {
                if (time - _startTime >= BandTime)
                {
                    _count = 0;
                    _total = 0;
                    // Clearing _startTime makes the next sample start a fresh band.
                    _startTime = 0;
                    _refValue = Math.Min(_refValue, average);
                    return true;
                }
            }
            return false;
        }
    }
}
