/*
 * Decides when a monitored value counts as triggered. IPolicy objects test one value per cycle.
 * Checker feeds a policy's result straight into an R_TRIG edge trigger. TimeChecker first requires
 * the policy to stay true until a DeviceTimer started with Time milliseconds times out.
 * CheckerFactory maps an algorithm name to one of these wrappers and copies thresholds and times
 * from an EndpointItem into the wrapped policy. While a checker's trigger output reads true it
 * returns true without evaluating, so each run needs Reset, which sets the trigger's RST.
 */
using Torrozo.Core.RT.Log;
using Torrozo.Core.Util;
using System;

namespace EPCommon.Model.Policy
{
    /// <summary>
    /// Stateless policy that is true only when the value is strictly above Threshold; the time and
    /// notify arguments are ignored. With Threshold 5, a value of 5.0 gives false and 5.01 gives
    /// true.
    /// </summary>
    public class RiseValue : IPolicy
    {
        public double Threshold { get; set; }
        public RiseValue()
        {
        }

        /// <summary>
        /// Nothing to clear, since the result depends only on the current value.
        /// </summary>
        public void Reset()
        {
        }
        public bool Calc(double value, long time, OnNotify notify)
        {
            return value > Threshold;
        }
    }

    /// <summary>
    /// Mirror of RiseValue: true only when the value is strictly below Threshold, so with Threshold
    /// 5 a value of 5.0 is false and 4.99 is true.
    /// </summary>
    public class FallValue : IPolicy
    {
        public double Threshold { get; set; }
        public FallValue()
        {
        }

        public void Reset()
        {
        }
        public bool Calc(double value, long time, OnNotify notify)
        {
            return value < Threshold;
        }
    }

    /// <summary>
    /// Wraps a policy with no hold time. The factory uses it for policies that receive their own
    /// timing settings, such as PeakDetector and RiseFall, which get ValidationTime directly.
    /// </summary>
    public class Checker<T> : IChecker where T : IPolicy
    {
        public IPolicy Policy { get { return _policy; } }
        /// <summary>
        /// Holds the instance passed to the constructor, and Policy exposes this same object. That
        /// is why the factory can cast Policy and set thresholds after construction.
        /// </summary>
        private T _policy = default(T);
        private R_TRIG _trigEvent = new R_TRIG();
        public Checker(T policy)
        {
            _policy = policy;
        }

        public void Reset()
        {
            // RST is set so the next run can fire again, and the policy's own history is cleared
            // as well.
            _trigEvent.RST = true;
            if (null != _policy)
                _policy.Reset();
        }
        public bool Check(string name, double value, long elapsedTime, long checkTime, OnNotify Notify)
        {
            // While the trigger output reads true, the policy is not evaluated again and the
            // checker keeps returning true.
            if (_trigEvent.Q)
                return true;
            // The policy receives the time since checkTime, not since start: with elapsedTime 3500
            // and checkTime 2500 it sees 1000.
            _trigEvent.CLK = _policy.Calc(value, elapsedTime - checkTime, Notify);
            if (_trigEvent.Q)
            {
                // The message quotes the full elapsed time and the value rounded to two decimals.
                string info = string.Format("{0} {1} is triggered by elpased {2} ms. Value is {3}.", name, _policy.ToString(), elapsedTime, value.ToString("F2"));
                Notify.Invoke(new InfoEventArgs { Type = EndPointFlag.Check, Info = info });
            }
            return _trigEvent.M;
        }
    }

    /// <summary>
    /// Adds a validation period: the trigger's CLK is fed only once the policy has kept returning
    /// true until the timer, started with Time milliseconds, reports a timeout. Time must be set
    /// before the first Check, because the timer is started with whatever value it holds.
    /// </summary>
    public class TimeChecker<T> : ITimer, IChecker where T : IPolicy
    {
        public IPolicy Policy { get { return _policy; } }
        public long Time { get; set; }

        private T _policy = default(T);
        private DeviceTimer _timer = new DeviceTimer();
        private R_TRIG _trigEvent = new R_TRIG();
        public TimeChecker(T policy)
        {
            _policy = policy;
        }

        public void Reset()
        {
            _trigEvent.RST = true;
            // Stopping the timer lets the next Check find it idle and begin a fresh validation
            // period.
            _timer.Stop();
            if (null != _policy)
                _policy.Reset();
        }

        /// <summary>
        /// R_TRIG pulse was checked by caller a cycle later, so we should hold it's state for next cycle checking.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <param name="elapsedTime"></param>
        /// <param name="checkTime"></param>
        /// <param name="Notify"></param>
        /// <returns></returns>
        public bool Check(string name, double value, long elapsedTime, long checkTime, OnNotify Notify)
        {
            if (_trigEvent.Q)
                return true;
            // On the first call after construction or Reset, the validation period begins here.
            if (_timer.IsIdle())
            {
                _timer.Start(Time);
            }
            // A failing cycle calls Start(Time) again and returns false without feeding the
            // trigger, so the timeout is counted from the last failing cycle. Example: with Time
            // 500 and the condition false at 320 ms but true after it, the timeout is measured
            // from the call made at 320 ms.
            if (!_policy.Calc(value, elapsedTime - checkTime, Notify))
            {
                _timer.Start(Time);
                return false;
            }
            // CLK is true only when the condition holds in this cycle and the timer has run out.
            _trigEvent.CLK = _timer.IsTimeout();
            if (_trigEvent.Q)
            {
                string info = string.Format("{0} {1} is triggered by elpased {2} ms, ValidationTime {3}", name, _policy.ToString(), elapsedTime, Time);
                Notify.Invoke(new InfoEventArgs { Type = EndPointFlag.Check, Info = info });
            }
            // Returns Q, whereas Checker returns M.
            return _trigEvent.Q;
        }
    }

    public class CheckerFactory
    {
        public CheckerFactory()
        {
        }

        /// <summary>
        /// Returns null for any type string not listed, and the match is exact and case-sensitive.
        /// Value and percentage policies are wrapped in TimeChecker with ValidationTime as the hold
        /// time. Range, gradient, peak, valley and rise/fall policies use Checker, and the item's
        /// Threshold becomes Baseline for the last four.
        /// </summary>
        public IChecker Create(EndpointItem item, string type)
        {
            IChecker inst = null;
            switch (type)
            {
                case "ALG_RISE_VALUE":
                    // These casts work because Policy returns the very instance created on this
                    // line.
                    inst = new TimeChecker<RiseValue>(new RiseValue());
                    ((ITimer)inst).Time = item.ValidationTime;
                    ((RiseValue)inst.Policy).Threshold = item.Threshold;
                    break;
                case "ALG_FALL_VALUE":
                    inst = new TimeChecker<FallValue>(new FallValue());
                    ((ITimer)inst).Time = item.ValidationTime;
                    ((FallValue)inst.Policy).Threshold = item.Threshold;
                    break;
                case "ALG_FALL_PERCENT":
                    inst = new TimeChecker<FallPecent>(new FallPecent());
                    ((ITimer)inst).Time = item.ValidationTime;
                    ((FallPecent)inst.Policy).Threshold = item.Threshold;
                    ((FallPecent)inst.Policy).TimeWindow = item.TimeWindow;
                    break;
                case "ALG_RISE_PERCENT":
                    inst = new TimeChecker<RisePecent>(new RisePecent());
                    ((ITimer)inst).Time = item.ValidationTime;
                    ((RisePecent)inst.Policy).Threshold = item.Threshold;
                    ((RisePecent)inst.Policy).TimeWindow = item.TimeWindow;
                    break;
                case "ALG_MIN_FALL_PERCENT":
                    inst = new TimeChecker<MinFallPecent>(new MinFallPecent());
                    ((ITimer)inst).Time = item.ValidationTime;
                    ((MinFallPecent)inst.Policy).Threshold = item.Threshold;
                    ((MinFallPecent)inst.Policy).TimeWindow = item.TimeWindow;
                    ((MinFallPecent)inst.Policy).BandTime = item.BandTime;
                    break;
                case "ALG_MAX_FALL_PERCENT":
                    inst = new TimeChecker<MaxFallPecent>(new MaxFallPecent());
                    ((ITimer)inst).Time = item.ValidationTime;
                    ((MaxFallPecent)inst.Policy).Threshold = item.Threshold;
                    ((MaxFallPecent)inst.Policy).TimeWindow = item.TimeWindow;
                    ((MaxFallPecent)inst.Policy).BandTime = item.BandTime;
                    break;
                case "ALG_MIN_RISE_PERCENT":
                    inst = new TimeChecker<MinRisePecent>(new MinRisePecent());
                    ((ITimer)inst).Time = item.ValidationTime;
                    ((MinRisePecent)inst.Policy).Threshold = item.Threshold;
                    ((MinRisePecent)inst.Policy).TimeWindow = item.TimeWindow;
                    ((MinRisePecent)inst.Policy).BandTime = item.BandTime;
                    break;
                case "ALG_MAX_RISE_PERCENT":
                    inst = new TimeChecker<MaxRisePecent>(new MaxRisePecent());
                    ((ITimer)inst).Time = item.ValidationTime;
                    ((MaxRisePecent)inst.Policy).Threshold = item.Threshold;
                    ((MaxRisePecent)inst.Policy).TimeWindow = item.TimeWindow;
                    ((MaxRisePecent)inst.Policy).BandTime = item.BandTime;
                    break;
                case "ALG_RANGE_IN":
                    inst = new Checker<RangeIn>(new RangeIn());
                    ((RangeIn)inst.Policy).Threshold = item.Threshold;
                    ((RangeIn)inst.Policy).TimeWindow = item.TimeWindow;
                    break;
                case "ALG_GRADIENT":
                    inst = new Checker<Gradient>(new Gradient());
                    ((Gradient)inst.Policy).Threshold = item.Threshold;
                    ((Gradient)inst.Policy).TimeWindow = item.TimeWindow;
                    break;
                case "ALG_PEAK":
                    // PeakDetector(true) serves ALG_PEAK and PeakDetector(false) serves
                    // ALG_VALLEY. RiseFall is split the same way between ALG_RISE_FALL (true) and
                    // ALG_FALL_RISE (false).
                    inst = new Checker<PeakDetector>(new PeakDetector(true));
                    ((PeakDetector)inst.Policy).Baseline = item.Threshold;
                    ((PeakDetector)inst.Policy).TimeWindow = item.TimeWindow;
                    ((PeakDetector)inst.Policy).ValidationTime = item.ValidationTime;
                    break;
                case "ALG_VALLEY":
                    inst = new Checker<PeakDetector>(new PeakDetector(false));
                    ((PeakDetector)inst.Policy).Baseline = item.Threshold;
                    ((PeakDetector)inst.Policy).TimeWindow = item.TimeWindow;
                    ((PeakDetector)inst.Policy).ValidationTime = item.ValidationTime;
                    break;
                case "ALG_RISE_FALL":
                    inst = new Checker<RiseFall>(new RiseFall(true));
                    ((RiseFall)inst.Policy).Baseline = item.Threshold;
                    ((RiseFall)inst.Policy).ValidationTime = item.ValidationTime;
                    ((RiseFall)inst.Policy).ValidationValue = item.ValidationValue;
                    break;
                case "ALG_FALL_RISE":
                    inst = new Checker<RiseFall>(new RiseFall(false));
                    ((RiseFall)inst.Policy).Baseline = item.Threshold;
                    ((RiseFall)inst.Policy).ValidationTime = item.ValidationTime;
                    ((RiseFall)inst.Policy).ValidationValue = item.ValidationValue;
                    break;
            }
            return inst;
        }
    }
}
