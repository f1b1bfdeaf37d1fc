/*
 * Turns one formula value per cycle into a trend signal and detects trigger events on it. Calc
 * replaces invalid values, can normalize them against a baseline and smooths them, keeping the
 * result in fd and the history. Check passes fd to the policy checker. On a rising edge it records
 * the trigger value and ticket and starts the postpone timer, and Trigger turns true once that
 * timer runs out while the checker still holds.
 */
using System;
using System.Linq;
using Torrozo.Core.Util;
using Torrozo.Core.RT.Log;

namespace EPCommon.Model
{
    public class TrendDataItem : DataItem
    {
        private Policy.IChecker _checker = null;

        public string Formula
        {
            get; set;
        }

        public bool Trigger
        {
            get
            {
                return trigger.CLK && overTimer.IsTimeout();
            }
        }

        public long TriggerTicket
        {
            get; private set;
        }

        public double TriggerValue
        {
            get; private set;
        }


        private long filterTime = 0;

        private R_TRIG triggerNormalize = new R_TRIG(); 
        private R_TRIG trigger = new R_TRIG();
        private long overTime = 0;
        private DeviceTimer overTimer = new DeviceTimer();

        public bool bSlope = false;

        private int normalizeCount = 0;
        private double normalizeValue = 0;

        public TrendDataItem(string name, string express, EndpointItem ep, string type, OnNotify notify)
            :base(name, notify)
        {
            this.Formula = $"{name}.Value = {express}";

            TriggerTicket = 0;
            TriggerValue = 0;
            filterTime = ep.FilterTime;
            overTime = ep.PostponeTime;
            _checker = Singleton<Policy.CheckerFactory>.Instance.Create(ep, type);

            // This case-sensitive match on the formula text selects the slope path in Calc.
            bSlope = Formula.Contains("Slope");

        }

        /// <summary>
        /// Latest output of Calc, which Check reads, so Check has to follow Calc in a cycle to test
        /// the current value.
        /// </summary>
        private double fd = 0;

        public double Calc(string name,double v,long elapsed,int delayTime,int normalizeTime)
        {
            v = Filter(v);

            if (bSlope)
            {
                // Slope path: stores 0 until elapsed passes delay, normalize and half the filter
                // time. On the first cycle past that point the rising edge clears the history, so
                // Slope only spans later samples.
                triggerNormalize.CLK = elapsed > delayTime + normalizeTime + filterTime/2;
                if (triggerNormalize.CLK)
                {
                    if (triggerNormalize.Q)
                    {
                        base.Reset();
                    }
                    fd = v;

                }
                else
                {
                    fd = 0;
                }

                Insert(fd, elapsed);
            }
            else
            {
                // Normalizing path, taken only when normalizeTime is above 0. For normalizeTime
                // after delayTime, raw values build a baseline and 1 is stored; afterwards the
                // value divided by the baseline mean is stored. Example: a baseline mean of 200
                // and a value of 150 give 0.75 before smoothing.
                triggerNormalize.CLK = (normalizeTime>0&&elapsed > delayTime);
                if (triggerNormalize.CLK)
                {
                    if (triggerNormalize.Q)
                    {
                        // Clearing the history also restarts Filter's growing window.
                        base.Reset();
                    }
                    if (elapsed < delayTime + normalizeTime)
                    {
                        normalizeValue += v;
                        ++normalizeCount;
                        fd = 1;
                    }
                    else
                    {
                        fd = (normalizeCount > 0) ? v / (normalizeValue / normalizeCount) : v;
                    }
                    fd = Filter(fd, filterTime,elapsed);

                    Insert(fd, elapsed);
                }
                else
                {
                    fd = Filter(v, filterTime, elapsed);
                    Insert(fd, elapsed);
                }
            }

            return fd;
        }

        public void Check(string name,long elapsed, long startTime)
        {

            if (_checker!=null)
            {
                trigger.CLK = _checker.Check(name,fd,elapsed,startTime,notify);
                if (trigger.Q)
                {
                    overTimer.Start(overTime);
                    TriggerValue = fd;
                    TriggerTicket = elapsed;
                }
            }
        }

        /// <summary>
        /// Hides DataItem.Reset rather than overriding it, so it runs only when called through a
        /// TrendDataItem reference.
        /// </summary>
        public void Reset()
        {
            if (_checker != null)
                _checker.Reset();

            fd = 0;

            // Leaves both rising-edge detectors high, so a new edge needs their inputs to go false
            // first.
            trigger.CLK = true;
            TriggerValue = 0;
            TriggerTicket = 0;

            overTimer.Stop();
            triggerNormalize.CLK = true;
            normalizeCount = 0;
            normalizeValue = 0;
            base.Reset();
        }

        private bool ParseExpress(string exp)
        {
            if (exp.IndexOf("SLOPE") < 0)
            {
                return false;
            }

            return true;
        }
    }
}
