/*
 * Flags a drop below a reference, the mean of every sample taken before TimeWindow elapses. Later
 * samples are compared with that fixed mean, and an info notice is raised when the trigger's
 * output is set.
 */
using System;
using Torrozo.Core.RT.Log;
using Torrozo.Core.Util;
using EPInterface.Datas;

namespace EPCommon.Model.Policy
{
    public class FallPecent : IPolicy
    {
        public long TimeWindow { get; set; }
        public double Threshold { get; set; }
        private int _count = 0;
        private double _total = 0;
        private double _refValue = 0;
        R_TRIG _trigEvent = new R_TRIG();

        public FallPecent()
        {
        }

        public void Reset()
        {
            _count = 0;
            _total = 0;
            _refValue = 0;
            _trigEvent.RST = true;
        }

        public bool Calc(double value, long time, OnNotify Notify)
        {
            // A TimeWindow of 0 keeps every sample in this averaging branch, so Calc then never
            // returns true.
            if (time < TimeWindow || 0 == TimeWindow)
            {
                _total += value;
                _count++;
                _refValue = _total / _count;
                return false;
            }
            else
            {
                if (value < _refValue)
                {
                    // Percent fall below the reference. With a reference of 200 and a value of 150
                    // this is 25, which passes a Threshold of 20 because the test is strictly
                    // greater.
                    double percent = Math.Abs((value - _refValue) / _refValue) * 100;
                    _trigEvent.CLK = percent > Threshold;
                    if (_trigEvent.CLK)
                    {
                        if (_trigEvent.Q)
                        {
                            Notify.Invoke(new InfoEventArgs() { Type = EndPointFlag.Info, Info = $"FallPecent {percent.ToString("F1")} over {Threshold}.Ref is {_refValue.ToString("F1")}, valuse is {value.ToString("F1")}" });
                        }
                        // Returns true on every sample while the fall stays past Threshold; only
                        // the notice depends on Q.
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
        }
    }
}
