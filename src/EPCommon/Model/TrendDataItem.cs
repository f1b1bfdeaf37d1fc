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

        private int normationCount = 0;
        private double normationValue = 0;

        public TrendDataItem(string name, string express, EndpointItem ep, string type, OnNotify notify)
            :base(name, notify)
        {
            this.Formula = $"{name}.Value = {express}";

            TriggerTicket = 0;
            TriggerValue = 0;
            filterTime = ep.FilterTime;
            overTime = ep.PostponeTime;
            _checker = Singleton<Policy.CheckerFactory>.Instance.Create(ep, type);

            bSlope = Formula.Contains("Slope");

        }

        private double fd = 0;

        public double Calc(string name,double v,long elpased,int deleyTime,int normalizeTime)
        {
            {
                {
                    v = Filter(v);

                    if (bSlope)
                    {
                        triggerNormalize.CLK = elpased > deleyTime + normalizeTime + filterTime/2;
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

                        Insert(fd, elpased);
                    }
                    else
                    {
                        triggerNormalize.CLK = (normalizeTime>0&&elpased > deleyTime);
                        if (triggerNormalize.CLK)
                        {
                            if (triggerNormalize.Q)
                            {
                                base.Reset();
                            }
                            if (elpased < deleyTime + normalizeTime)
                            {
                                normationValue += v;
                                ++normationCount;
                                fd = 1;
                            }
                            else
                            {
                                fd = (normationCount > 0) ? v / (normationValue / normationCount) : v;
                            }
                            fd = Filter(fd, filterTime,elpased);

                            Insert(fd, elpased);
                        }
                        else
                        {
                            fd = Filter(v, filterTime, elpased);
                            Insert(fd, elpased);
                        }
                    }
                }

            }

            return fd;
        }

        public void Check(string name,long elpased, long startTime)
        {

            if (_checker!=null)
            {
                trigger.CLK = _checker.Check(name,fd,elpased,startTime,notify);
                if (trigger.Q)
                {
                    overTimer.Start(overTime);
                    TriggerValue = fd;
                    TriggerTicket = elpased;
                }
            }
        }

        public void Reset()
        {
            if (_checker != null)
                _checker.Reset();

            fd = 0;

            trigger.CLK = true;
            TriggerValue = 0;
            TriggerTicket = 0;

            overTimer.Stop();
            triggerNormalize.CLK = true;
            normationCount = 0;
            normationValue = 0;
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
