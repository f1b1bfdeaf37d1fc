using System;
using Torrozo.Core.RT.Log;
using Torrozo.Core.Util;
using EPInterface.Datas;

namespace EPCommon.Model.Policy
{
    public class RisePecent : IPolicy
    {
        public long TimeWindow { get; set; }
        public double Threshold { get; set; }
        private int _count = 0;
        private double _total = 0;
        private double _refVaule = 0;
        R_TRIG _trigEvent = new R_TRIG();

        public RisePecent()
        {
        }

        public void Reset()
        {
            _count = 0;
            _total = 0;
            _refVaule = 0;
            _trigEvent.RST = true;
        }

        public bool Calc(double value, long time, OnNotify Notify)
        {
            if (time < TimeWindow || 0 == TimeWindow)
            {
                _total += value;
                _count++;
                _refVaule = _total / _count;
                return false;
            }

            if (value > _refVaule)
            {
                double pecent = Math.Abs((value - _refVaule) / _refVaule) * 100;
                _trigEvent.CLK = pecent >= Threshold;
                if (_trigEvent.CLK)
                {
                    if (_trigEvent.Q)
                    {
                        Notify.Invoke(new InfoEventArgs() { Type = EndPointFlag.Info, Info = $"RisePecent {pecent.ToString("F1")} over {Threshold}.Ref is {_refVaule.ToString("F1")}, valuse is {value.ToString("F1")}" });
                    }
                    return true;
                }
                else
                {
                    _trigEvent.RST = true;
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
    }
}
