/*
 * Keeps the recent history of one numeric signal in ring buffers and derives statistics from it. A
 * subclass passes each sample first to Filter(value, filterTime, ticket), which records the raw
 * value at the current slot and returns a moving average. It then calls Insert, which stores the
 * result with its ticket and advances the shared index. Avg, Avg2, Per and Slope read backwards
 * from the slot before index, so they see the last inserted sample.
 */
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Torrozo.Core.RT.Log;

namespace EPCommon.Model
{
    public class DataItem
    {
        protected int index = 0;
        /// <summary>
        /// The three arrays are sized from this value at construction, and the modular indexing
        /// below wraps with the same static value.
        /// </summary>
        public static int BufferSize = 256;

        public string Name { get; set; }
        public OnNotify notify;
        private double[] rawData = null;
        private double[] buffer = null;
        private long[] tickets = null;

        private double perCount = 0;
        private double perValue = 0;

        private int counter = 0;
        private long startTimer = 0;

        public DataItem(string name, OnNotify notify)
        {
            Name = name;
            this.notify = notify;
            rawData = new double[BufferSize];
            buffer = new double[BufferSize];
            tickets = new long[BufferSize];
            Reset();
        }

        public void Reset()
        {
            index = 0;
            for (int i = 0; i < BufferSize; i++)
            {
                rawData[i] = 0;
                buffer[i] = 0;
                tickets[i] = 0;
            }
            counter = 0;
            startTimer = 0;
            perCount = 0;
            perValue = 0;
        }

        /// <summary>
        /// Moving average whose window grows by one sample for each call that falls within
        /// filterTime ticks of the first call, then stays fixed. Example: with filterTime 100 and
        /// samples at tickets 10, 50, 90 and 130, the first and second return their own value. The
        /// third averages two raw values, and the fourth still averages two.
        /// </summary>
        protected double Filter(double value, long filterTime, long ticket)
        {
            rawData[index] = value;
            if (startTimer == 0)
            {
                startTimer = ticket;
                counter = 0;
                return value;
            }
            if (ticket - startTimer < filterTime) 
            { 
                ++counter;
            }
            if (counter == 0)
                return value;
            var ret = filter(value, ticket);
            return ret/counter;
        }

        private double filter(double value, long ticket)
        {
            var ret = value;

            for (int i =0; i < counter - 1; i++)
            {
                // Reads the raw value i+1 slots back from the current index; adding BufferSize
                // before the modulo keeps the slot non-negative when index is small.
                ret += rawData[(index - 1 - i%BufferSize+BufferSize)%BufferSize];
            }
            return ret;
        }

        private double filterWithLog(double value, long ticket)
        {
            System.Text.StringBuilder str = new System.Text.StringBuilder();
            str.Append(string.Format("Filter value is {0}, counter is {1}, ticket is {2}，", 
                value.ToString("F2"), counter, ticket));

            var ret = value;
            for (int i = 0; i < counter - 1; i++)
            {
                str.Append(rawData[(index - 1 - i%BufferSize + BufferSize) % BufferSize].ToString("F2") +",");
                ret += rawData[(index - 1 - i % BufferSize + BufferSize) % BufferSize];
            }

            LOG.Info(str.ToString()+","+$"avg is {(ret/counter).ToString("F2")}");
            return ret;
        }

        /// <summary>
        /// Called after Filter for the same sample, so rawData and buffer hold that sample at the
        /// same slot before index moves on.
        /// </summary>
        protected void Insert(double value, long ticket)
        {
            buffer[index] = value; 
            tickets[index] = ticket; 
            index = (index + 1 )% BufferSize;
        }


        /// <summary>
        /// Walks back from the newest sample and returns the first slot that is more than time
        /// ticks older. Example: with time 500 and tickets 1000, 1200, 1400 and 1600 (1600 newest),
        /// it returns the slot holding 1000. It gives -1 on an empty ticket, on tickets that do not
        /// increase, or once it reaches half of BufferSize in steps.
        /// </summary>
        private int Pre(long time)
        {
            var steps = 1;

            var pos = (index - 1 + BufferSize) % BufferSize;

            while (true)
            {
                var prei = (index -1 - steps + BufferSize) % BufferSize;
                if ( tickets[prei]==0|| tickets[pos]==0 || tickets[pos] <= tickets[prei])
                    return -1;

                if (tickets[pos] - tickets[prei] > time)
                    return prei;

                ++steps;

                if (steps >= BufferSize /2)
                    return -1;
            }
        }

        public double Avg(int count)
        {
            return Avg(buffer, count);
        }

        public double Avg2(int count)
        {
            return Avg(rawData, count);
        }

        private double Avg(double[] data, int count)
        {
            if (count == 0)
                return 0;
            double sum = 0;
            for (int i = 0; i < count; i++)
                sum += data[(index - 1 - i % BufferSize + BufferSize) % BufferSize];

            return sum / count;
        }

        /// <summary>
        /// The first count calls add the latest buffered value to a baseline and return 0. Later
        /// calls return the latest value's relative change from the baseline mean. Example: count 3
        /// with 10, 10, 10 gives a mean of 10, so a later 12 returns 0.2.
        /// </summary>
        public double Per(int count)
        {
            if (perCount < count)
            {
                perValue += buffer[(index - 1 + BufferSize) % BufferSize];
                perCount++;
                return 0;
            }
            else
            {
                var avg = perValue / perCount;
                return (buffer[(index - 1 + BufferSize) % BufferSize] - avg) / avg;
            }
        }

        public double Slope(long time)
        {
            var i = Pre(time);
            if ( i < 0)
            {
                return 0;
            }

            int k = (index - 1 + BufferSize) % BufferSize;
            var delta = buffer[k] - buffer[i];
            // Dividing the tick difference by 1000 gives the slope per thousand ticks.
            var actualtime = (tickets[k] - tickets[i]) / 1000.0;

            return delta / actualtime;
        }

        /// <summary>
        /// Replaces NaN or infinity with the newest buffered value, which is 0 after Reset.
        /// </summary>
        protected double Filter(double value)
        {
            if ( Invalid(value))
            {
                value = buffer[(index - 1 + BufferSize) % BufferSize];
            }

            return value;
        }

        private bool Invalid(double value)
        {
            return double.IsInfinity(value) || double.IsNaN(value);
        }

    }
}
