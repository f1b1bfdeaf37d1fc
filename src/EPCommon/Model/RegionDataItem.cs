/*
 * Averages one band of a light sample into a filtered history. Each Calc averages light over the
 * index bounds that findRegion found, then smooths the result with Filter and stores it with
 * Insert.
 */
namespace EPCommon.Model
{
    public class RegionDataItem : DataItem
    {
        private double[] waves = new double[EpConst.MAX_RAW_DATA_LENGTH];
        private long filterTime = 0;
        private int lower = 0;
        private int upper = 0;

        public RegionDataItem(string name, ushort low, ushort high, long filtertime, double[] waves, OnNotify notify)
            :base(name, notify)
        {
            filterTime = filtertime;
            findRegion(low, high, waves);
        }

        public void Reset(ushort low,ushort high,double[] waves)
        {
            Reset();
            findRegion(low, high, waves);
        }

        public double Calc(ushort[] light,long elapsed)
        {
            double sum = 0;
            for (int i = lower; i < upper; i++)
            {
                sum += light[i];
            }

            double value = (upper - lower > 0) ? sum / (upper - lower) : 0;
            value = Filter(value, filterTime, elapsed);

            Insert(value, elapsed);
            return value;
        }

        /// <summary>
        /// Scans waves from index 0 and stops at the first value above high. Example: waves 400,
        /// 401, … 410 with low 402 and high 405 give lower 1 and upper 5, so Calc averages light[1]
        /// to light[4].
        /// </summary>
        private void findRegion(ushort low, ushort high, double[] waves)
        {
            lower = 0;
            upper = 0;
            for (int i = 0; i < EpConst.MAX_RAW_DATA_LENGTH; i++)
            {
                if (waves[i] < low)
                    lower = i;

                if (waves[i] <= high)
                    upper = i;

                if (waves[i] > high)
                    return;
            }
        }

    }


}
