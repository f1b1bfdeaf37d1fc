/*
 * Detects a peak, or a valley when constructed with false, by stepping a sample stream through a
 * small state machine. FindEntry waits for the value to cross Baseline. FindDatumPoint1 waits for
 * a trend toward the extreme that lasts TimeWindow, and FindDatumPoint2 waits for the reversal to
 * last ValidationTime. Wait then latches the result. MovingWindow keeps recent samples so that
 * small counter-moves can be judged against the change over a window and forgiven as noise, up to
 * a limit.
 */
using System;
using System.Linq;
using Torrozo.Core.RT.Log;
using EPInterface.Datas;

namespace EPCommon.Model.Policy
{
    /// <summary>
    /// A value and its tick; a tick of 0 marks an unset point throughout the detector.
    /// </summary>
    public class TickData
    {
        public double dValue;
        public long nTick;

        public TickData()
        {
            Reset();
        }

        public void Reset()
        {
            dValue = 0;
            nTick = 0;
        }
    }

    public class PeakDetector : IPolicy
    {
        /// <summary>
        /// FAULT_FACTOR scales the windowed change into a noise tolerance, FAULT_TOLERANCE scales
        /// EpConst.MAX_INTERVAL in the noise-limit divisor, and ROUND_NUMBER rounds those limits.
        /// All three are static, so every instance shares them.
        /// </summary>
        public static double PV_FAULT_FACTOR = 0.05;
        public static double PV_FAULT_TOLERANCE = 0.2;
        public static double PV_ROUND_NUMBER = 0.5;

        private enum Step
        {
            FindEntry,
            FindDatumPoint1,
            FindDatumPoint2,
            Wait
        };

        /// <summary>
        /// True looks for a peak above Baseline; false looks for a valley below it.
        /// </summary>
        bool _peak = false;
        private TickData _firstPoint = new TickData();
        private TickData _secondPoint = new TickData();
        private TickData _prevPoint = new TickData();
        private MovingWindow _mv = new MovingWindow();
        private Step _step = Step.FindEntry;
        private int _firstNoiseNum = 0;
        private int _secondNoiseNum = 0;
        /// <summary>
        /// Noise limits for the two datum steps, set in Reset from the window lengths.
        /// </summary>
        private int _MaxFirstNoiseNum = 0;
        private int _MaxSecondNoiseNum = 0;
        /// <summary>
        /// Length given to MovingWindow.Update. It is kept 1000 ticks longer than the larger window
        /// so that findPoint can still reach a point that far back.
        /// </summary>
        private long _mwLength = 0;
        public long TimeWindow { get; set; }
        public long ValidationTime { get; set; }
        public double Baseline { get; set; }

        public PeakDetector(bool bPeak)
        {
            _peak = bPeak;
        }

        /// <summary>
        /// Must run after TimeWindow and ValidationTime are set and before the first Calc, because
        /// the constructor leaves the window length and noise limits at zero.
        /// </summary>
        public void Reset()
        {
            _mv.Reset();
            _prevPoint.Reset();
            _firstPoint.Reset();
            _secondPoint.Reset();
            _firstNoiseNum = _secondNoiseNum = 0;
            _step = Step.FindEntry;

            _mwLength = Math.Max(TimeWindow, ValidationTime) + 1000;
            // Adding 0.5 before the int cast rounds the quotient, so 12.6 becomes 13. The limit
            // grows with the window length.
            _MaxFirstNoiseNum = (int)(TimeWindow / (EpConst.MAX_INTERVAL * PV_FAULT_TOLERANCE) + PV_ROUND_NUMBER);
            _MaxSecondNoiseNum = (int)(ValidationTime / (EpConst.MAX_INTERVAL * PV_FAULT_TOLERANCE) + PV_ROUND_NUMBER);
        }

        public bool Calc(double dValue, long time, OnNotify Notify)
        {
            // bOver tests which side of Baseline the value is on, and bTrend the direction since
            // the previous sample; both are flipped for a valley, and ties count as trend.
            bool bOver = _peak ? dValue > Baseline : dValue < Baseline;
            bool bTrend = _peak ? dValue >= _prevPoint.dValue : dValue <= _prevPoint.dValue;


            // Saved so that a step change is logged once, after the switch.
            var entry = _step;

            switch (_step)
            {
                case Step.FindEntry:
                    // The crossing sample becomes the previous point from which the trend is
                    // measured.
                    if (bOver)
                    {
                        _step = Step.FindDatumPoint1;
                        _prevPoint.nTick = time;
                        _prevPoint.dValue= dValue;
                    }
                    break;

                case Step.FindDatumPoint1:
                    if (!bTrend)
                    {
                        // A counter-move is forgiven as noise when it is at most 5% of the change
                        // since the point one TimeWindow back. With a value of 100 and a
                        // window-old point of 60, a counter-move up to 2 is forgiven. findPoint
                        // gives 0 until such a point exists, which makes the tolerance 5% of the
                        // value itself.
                        double rise = Math.Abs(dValue - _prevPoint.dValue);
                        double fault = PV_FAULT_FACTOR * Math.Abs(dValue - _mv.findPoint(time, TimeWindow));
                        bTrend = rise <= fault;
                        if (bTrend)
                        {
                            // Past the noise limit a counter-move counts as a real break. The
                            // counter clears only when the first point is lost.
                            if (++_firstNoiseNum > _MaxFirstNoiseNum)
                            {
                                bTrend = false;
                            }
                        }
                    }

                    if (bTrend)
                    {
                        // The trend's start is the previous sample, not the current one.
                        if (_firstPoint.nTick == 0)
                        {
                            _firstPoint.nTick = _prevPoint.nTick;
                            _firstPoint.dValue = _prevPoint.dValue;
                        }
                        else
                        {
                            if (bOver)
                            {
                                // The step moves on only when the trend has lasted TimeWindow from
                                // its start while still past Baseline. Falling back across
                                // Baseline drops the start.
                                if (time - _firstPoint.nTick >= TimeWindow)
                                {
                                    _step = Step.FindDatumPoint2;
                                }
                            }
                            else
                            {
                                _firstPoint.Reset();
                                LOG.Info($"_first is reset by bOverLine is {bOver}");
                            }
                        }
                    }
                    else
                    {
                        // A broken trend drops the start, so timing begins again from the next
                        // trend sample.
                        _firstPoint.Reset();
                        LOG.Info($"_first is reset by bTrend is {bTrend}");
                    }

                    _prevPoint.nTick = time;
                    _prevPoint.dValue = dValue;

                    // While a start is held, the current sample goes into the window. Without one,
                    // the window and the noise count are cleared so that stale points cannot set
                    // the tolerance.
                    if (_firstPoint.nTick > 0)
                    {
                        _mv.Update(_prevPoint, time, _mwLength);
                    }
                    else
                    {
                        _firstNoiseNum = 0;
                        _mv.Reset();
                    }

                    break;

                case Step.FindDatumPoint2:
                    // In this step a move against the peak direction is the wanted turn. A move
                    // with the peak direction is forgiven as noise when it is under 5% of the
                    // change since the point one ValidationTime back, up to the second noise
                    // limit.
                    bool bTurn = !bTrend;
                    if (!bTurn)
                    {
                        // The window is not updated in this step, so this lookup uses samples
                        // stored during FindDatumPoint1.
                        bTurn = Math.Abs(dValue - _prevPoint.dValue) < PV_FAULT_FACTOR * Math.Abs(dValue - _mv.findPoint(time, ValidationTime));
                        if (bTurn)
                            if(++_secondNoiseNum > _MaxSecondNoiseNum)
                                bTurn = false;
                    }

                    if (bTurn)
                    {
                        // The turn's start is the previous sample. The step moves to Wait once the
                        // turn has lasted ValidationTime from that start.
                        if (_secondPoint.nTick == 0)
                        {
                            _secondPoint.nTick = _prevPoint.nTick;
                            _secondPoint.dValue = _prevPoint.dValue;
                        }
                        else
                        {
                            if (_secondPoint.nTick > 0 && (time - _secondPoint.nTick >= ValidationTime))
                            {
                                _step = Step.Wait;
                            }
                        }
                    }
                    else
                    {
                        // A sample that keeps the old trend beyond the noise tolerance restarts
                        // the turn and its noise count.
                        _secondPoint.Reset();
                        _secondNoiseNum = 0;
                    }
                    _prevPoint.nTick = time;
                    _prevPoint.dValue = dValue;
                    break;

                case Step.Wait:
                    // Wait is terminal: every later Calc returns true until Reset.
                    break;
            }

            // Logs only on a step change, together with both datum points.
            if (_step != entry)
            {
                var info = $"Find {_step.ToString()} , Value {dValue.ToString("F1")},Time {time}, bOver is {bOver}, " + 
                    $"bTrend is {bTrend} First Poinit is {_firstPoint.dValue.ToString("F1")}, {_firstPoint.nTick}" +
                     $"Second Poinit is {_secondPoint.dValue.ToString("F1")}, {_secondPoint.nTick}";
                LOG.Info(info);
            }

            return _step == Step.Wait;
        }
    }

    /// <summary>
    /// Recent samples, oldest first, held as copies.
    /// </summary>
    public class MovingWindow
    {
        System.Collections.Generic.List<TickData> _movingPoints = new System.Collections.Generic.List<TickData>();

        public MovingWindow()
        {

        }

        public void Reset()
        {
            _movingPoints.Clear();
        }
        /// <summary>
        /// Scans from the oldest point and returns the first one at least nWindowTime old. With
        /// ticks added in rising order, that is the oldest point if it is old enough, and 0 when
        /// none is or the window is empty.
        /// </summary>
        public double findPoint(long nTickCount, long nWindowTime)
        {
            double ret = 0;
            foreach (var mp in _movingPoints)
            {
                if (nTickCount - mp.nTick >= nWindowTime)
                {
                    ret = mp.dValue;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Drops at most one point per call: the head, and only when it is more than nWindowTime
        /// older than time. A true result means the window has spanned that length. The sample is
        /// copied, so the caller can reuse its TickData.
        /// </summary>
        public bool Update(TickData value, long time, long nWindowTime)
        {
            bool ret = false;
            if (_movingPoints.Count() > 0)
            {
                if (time - _movingPoints.First().nTick > nWindowTime)
                {
                    ret = true;
                    _movingPoints.RemoveAt(0);
                }
            }
            _movingPoints.Add(new TickData() { nTick = value.nTick, dValue = value.dValue });

            return ret;
        }

        /// <summary>
        /// Range of the stored values, max minus min. On an empty window, reading the first item
        /// throws.
        /// </summary>
        public double Diff()
        {
            double nMin, nMax;
            nMin = nMax = _movingPoints[0].dValue;

            foreach (var mp in _movingPoints)
            {
                nMin = Math.Min(nMin, mp.dValue);
                nMax = Math.Max(nMax, mp.dValue);
            }

            return nMax - nMin;
        }
    }
}
