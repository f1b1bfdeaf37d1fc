/*
 * Detects a move past Baseline followed by a sustained pullback from the extreme reached, in the
 * rising or falling direction chosen at construction. Each Calc call feeds one sample through a
 * step machine that tracks the extreme in _datumpoint. Calc returns true once the pullback is
 * confirmed, and stays latched until Reset is called.
 */
using System;
using Torrozo.Core.RT.Log;
using EPInterface.Datas;

namespace EPCommon.Model.Policy
{
    public class RiseFall : IPolicy
    {
        private enum Step
        {
            FindEntry,
            FindDatumPoint,
            Judge,
            Wait,
        };

        /// <summary>
        /// True judges upward moves: over means above Baseline, and trend means a new high. False
        /// mirrors both checks downward.
        /// </summary>
        bool _rise;
        private Step _step = Step.FindEntry;
        private TickData _datumpoint = new TickData();

        public double Baseline { get; set; }
        public long ValidationTime { get; set; }
        public double ValidationValue { get; set; }

        public RiseFall(bool rise)
        {
            _rise = rise;
        }

        public void Reset()
        {
            _step = Step.FindEntry;
            _datumpoint.Reset();
        }
        public bool Calc(double dValue, long time, OnNotify Notify)
        {
            bool bOver = _rise ? dValue > Baseline : dValue < Baseline;
            // Compares against the datum as it stood before this call updates it.
            bool bTrend = _rise ? dValue > _datumpoint.dValue : dValue < _datumpoint.dValue;

            var entry = _step;
            switch (_step)
            {
                case Step.FindEntry:
                    // Until the value crosses Baseline, the datum follows every sample, so the
                    // crossing sample becomes the first extreme.
                    _datumpoint.nTick = time;
                    _datumpoint.dValue = dValue;
                    if (bOver)
                    {
                        _step = Step.FindDatumPoint;
                    }
                    break;

                case Step.FindDatumPoint:
                    if (bOver)
                    {
                        if (bTrend)
                        {
                            _datumpoint.nTick = time;
                            _datumpoint.dValue = dValue;
                        }
                        else
                        {
                            // The first sample that is not a new extreme starts judging the
                            // pullback.
                            _step = Step.Judge;
                        }
                    }
                    else
                    {
                        _step = Step.FindEntry;
                    }
                    break;

                // Judge does not check bOver, so the value may fall back across Baseline here
                // without leaving this step.
                case Step.Judge:
                    if (bTrend)
                    {
                        _datumpoint.nTick = time;
                        _datumpoint.dValue = dValue;
                        _step = Step.FindDatumPoint;
                    }
                    else
                    {
                        if (time - _datumpoint.nTick > ValidationTime)
                        {
                            // Rising example with ValidationValue 0.1: datum 15, value 13 gives
                            // 2/15 ≈ 0.133, so the step moves to Wait.
                            if (Math.Abs(_datumpoint.dValue - dValue) / Math.Abs(_datumpoint.dValue) > ValidationValue)
                            {
                                _step = Step.Wait;
                            }
                        }
                    }
                    break;
                case Step.Wait:
                    // Calc stays here until Reset is called.
                    break;
            }

            // Notify is only invoked on a step change, not on every sample.
            if (_step != entry)
            {
                string info = $"Find {_step.ToString()} , Value {dValue.ToString("F1")},Time {time}, bOver is {bOver}, " +
                     $"bTrend is {bTrend} Poinit is {_datumpoint.dValue.ToString("F1")}, {_datumpoint.nTick}";
                Notify.Invoke(new InfoEventArgs() { Type = EndPointFlag.Info, Info = info });
            }

            return _step == Step.Wait;
        }
    }
}
