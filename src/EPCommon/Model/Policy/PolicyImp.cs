/*
 * Holds TimeWindow, Threshold and BandTime settings and has no behaviour of its own.
 */
namespace EPCommon.Model.Policy
{
    public class PolicyImp
    {
        public long TimeWindow { get; set; }
        public double Threshold { get; set; }
        public long BandTime { get; set; }

    }
}
