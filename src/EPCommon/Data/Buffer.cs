/*
 * Keeps per-channel sample history in fixed-size ring buffers and records recipe and step timing.
 * DataBlock allocates its slot array once, writes each incoming item into the slot at _index, then
 * advances and wraps that index. Readers either take the newest slot or scan forward from an index
 * they hold, up to _index, filtering by ticket and by a count of zero samples. DataBuffer pairs
 * one block for raw counts with one for processed items and adds hardware data and step start and
 * end times. BufferManager creates one DataBuffer per channel and hands them out by channel
 * number.
 */
using Torrozo.Core.RT.Log;
using Torrozo.Core.Util;
using EPCommon.File;
using EPInterface.Data;
using System;
using System.Collections.Generic;

namespace EPCommon.Data
{
    public class DataBlock
    {
        private string _name;
        private RawDataItem _item;

        /// <summary>
        /// Guards only _index; slot contents are copied outside the lock.
        /// </summary>
        private object _locker = new object();

        /// <summary>
        /// Next slot to write; the newest written slot is the one before it, which wraps to the
        /// last slot when this is 0.
        /// </summary>
        private int _index = 0;
        private RawDataItem[] _items = null;

        public DataBlock(string name, long size, int dataLen, int extraLen)
        {
            _name = name;
            CreateBuffer(size, dataLen, extraLen);
            // _item is scratch storage for the parameterless Read; its arrays use the fixed
            // maximum sizes rather than dataLen and extraLen.
            _item.RawData = new ushort[EpConst.MAX_RAW_DATA_LENGTH];
            _item.RegionData = new double[32];
            _item.TrendData = new double[32];
        }

        /// <summary>
        /// Moves the write position back to slot 0 without clearing data, so the next write
        /// overwrites slot 0 and forward scans stop at slot 0.
        /// </summary>
        public void Reset()
        {
            lock (_locker)
            {
                _index = 0;
            }
        }
        public void Write(ushort[] buffer, int counter, long ticket)
        {
            // The slot is filled first and the advanced index is published under the lock
            // afterwards, so a reader that stops at _index does not reach a slot that is still
            // being copied.
            var index = _index;

            // Copies at most the slot's length: a longer buffer is truncated, and a shorter one
            // leaves the rest of RawData as it was on the previous lap.
            var len = buffer.Length > _items[index].RawData.Length ? _items[index].RawData.Length : buffer.Length;
            for (int i = 0; i < len; i++)
                _items[index].RawData[i] = buffer[i];

            // Raw writes carry no trend values, so trend data is zeroed; RegionData is left as it
            // was.
            for (int i = 0; i < _items[index].TrendData.Length; i++)
                _items[index].TrendData[i] = 0;

            _items[index].Counter = counter;
            _items[index].Ticket = ticket;
            // With a size of 3000, a write at slot 2999 wraps the index to 0.
            index += 1;
            if (index >= _items.Length)
                index = 0;
            lock (_locker)
            {
                _index = index;
            }
        }

        /// <summary>
        /// Copies a processed item into the slot at _index and advances like the raw Write; Counter
        /// is not copied.
        /// </summary>
        public void Write(ref RawDataItem item)
        {
            var index = _index;

            _items[index].Ticket = item.Ticket;
            _items[index].RegionNum = item.RegionNum;
            _items[index].TrendNum = item.TrendNum;

            var len = item.RawData.Length > _items[index].RawData.Length ? _items[index].RawData.Length : item.RawData.Length;
            for (int i = 0; i < len; i++)
                _items[index].RawData[i] = item.RawData[i];

            len = item.RegionData.Length > _items[index].TrendData.Length ? _items[index].TrendData.Length : item.RegionData.Length;
            for (int i = 0; i < len; i++)
                _items[index].RegionData[i] = item.RegionData[i];

            len = item.TrendData.Length > _items[index].TrendData.Length ? _items[index].TrendData.Length : item.TrendData.Length;
            for (int i = 0; i < len; i++)
                _items[index].TrendData[i] = item.TrendData[i];
            
            index += 1;
            if (index >= _items.Length)
                index = 0;
            lock (_locker)
            {
                _index = index;
            }
        }

        /// <summary>
        /// Overwrites an existing slot in place without moving _index, so the newest-slot read and
        /// the scan limit are unchanged; index must lie inside the slot array.
        /// </summary>
        public void Update(ref RawDataItem item, int index)
        {
            _items[index].Ticket = item.Ticket;
            _items[index].RegionNum = item.RegionNum;
            _items[index].TrendNum = item.TrendNum;

            var len = item.RawData.Length > _items[index].RawData.Length ? _items[index].RawData.Length : item.RawData.Length;
            for (int i = 0; i < len; i++)
                _items[index].RawData[i] = item.RawData[i];

            len = item.RegionData.Length > _items[index].TrendData.Length ? _items[index].TrendData.Length : item.RegionData.Length;
            for (int i = 0; i < len; i++)
                _items[index].RegionData[i] = item.RegionData[i];

            len = item.TrendData.Length > _items[index].TrendData.Length ? _items[index].TrendData.Length : item.TrendData.Length;
            for (int i = 0; i < len; i++)
                _items[index].TrendData[i] = item.TrendData[i];          
        }

        /// <summary>
        /// Returns the newest slot through _item, so the arrays in the returned item are reused and
        /// overwritten by the next call. With _index 0 and 3000 slots it reads slot 2999. When
        /// there is more than one slot, only that slot is examined, and if it fails the zero check,
        /// _item keeps its earlier data.
        /// </summary>
        public RawDataItem Read()
        {
            var index = 0;

            lock (_locker)
            {
                index = (_index - 1 + _items.Length) % _items.Length;
            }
            Read(index, 0, ref _item);
            return _item;
        }

        /// <summary>
        /// Reads the newest slot into the caller's item; the result is the index after that slot if
        /// it was copied.
        /// </summary>
        public int Read(ref RawDataItem item)
        {
            var index = 0;

            lock (_locker)
            {
                index = (_index - 1 + _items.Length) % _items.Length;
            }
            return Read(index, 0, ref item);
        }

        public int Read(int idx, ref RawDataItem item)
        {
            return Read(idx, 0, ref item);
        }

        /// <summary>
        /// Scans forward from idx, wrapping, up to but not including _index, for the first slot
        /// whose Ticket exceeds ticket and that passes CheckValid unless ignore is set. It copies
        /// that slot and returns the index after it, so the caller can pass the result back in to
        /// continue; if no slot qualifies it returns idx unchanged. Ticket, TrendNum and RegionNum
        /// are overwritten for every slot examined, rejected ones included.
        /// </summary>
        public int Read(int idx, long ticket, ref RawDataItem item, bool ignore = false)
        {
            // An index past the end is returned as is with nothing read; idx equal to _index also
            // reads nothing.
            if (idx >= _items.Length)
                return idx;

            bool ret = false;
            int save = idx;
            var index = idx;

            lock (_locker)
            {
                index = _index;
            }

            while (idx != index)
            {
                item.Ticket = _items[idx].Ticket;
                item.TrendNum = _items[idx].TrendNum;
                item.RegionNum = _items[idx].RegionNum;

                if (item.Ticket > ticket && (ignore || CheckValid(_items[idx])))
                {
                    // Byte counts come from the caller's arrays (2 bytes per ushort, 8 per
                    // double), so those arrays must not be longer than the slot's or BlockCopy
                    // throws.
                    Buffer.BlockCopy(_items[idx].RawData, 0, item.RawData, 0, item.RawData.Length * 2);
                    Buffer.BlockCopy(_items[idx].TrendData, 0, item.TrendData, 0, item.TrendData.Length * 8);
                    Buffer.BlockCopy(_items[idx].RegionData, 0, item.RegionData, 0, item.RegionData.Length * 8);
                    ret = true;
                    idx = (idx + 1) % _items.Length;
                    break;

                }
                idx = (idx + 1) % _items.Length;
            }

            return ret ? idx : save;
        }

        /// <summary>
        /// A slot with 1000 or more zero samples, for example 1000 zeros out of 2048, is logged and
        /// rejected by the scan.
        /// </summary>
        int InvalidZeroDataCount = 1000;
        private bool CheckValid(RawDataItem item)
        {
            int count = 0;
            for (int i = 0; i <item.RawData.Length; i++)
            {
                if (item.RawData[i] == 0)
                {
                    count++;
                }
            }
            if (count >= InvalidZeroDataCount)
            {
                LOG.Warning(string.Format("Invalid Data, ticket {0}", item.Ticket));
                return false;
            }
            return true;
        }

        private void CreateBuffer(long size, int dataLen, int extraLen)
        {
            // Each slot gets its own arrays, allocated once; writes only copy into them.
            _items = new RawDataItem[size];

            for (int i = 0; i < _items.Length; i++)
            {
                _items[i] = new RawDataItem();
                _items[i].RawData = new ushort[dataLen];
                _items[i].RegionData = new double[extraLen];
                _items[i].TrendData = new double[extraLen];
            }
        }
    }

    /// <summary>
    /// Holds one channel's raw and processed ring buffers, its hardware description and its recipe
    /// and step timestamps.
    /// </summary>
    public class DataBuffer
    {
        /// <summary>
        /// Milliseconds from the local clock, used for every recipe and step timestamp.
        /// </summary>
        public long Ticket { get { return DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond; } }
        public long Len { get; private set; }
        private object locker = new object();
        private HardwareInfo hardware;
        DataBlock rawBuffer = null;
        DataBlock dataBuffer = null;
        StepInfo[] steps = new StepInfo[(int)FileConst.Max_Step];
        long recipeTicket = 0;
        long stepTicket = 0;
        int step = 0;
        /// <summary>
        /// Reused by QueryStepTimes, so callers get the same list instance on every call.
        /// </summary>
        List<long> stepTickets = new List<long>();
        bool running = false;

        public DataBuffer() : this(3000)
        {
        }

        public DataBuffer(long size = 3000)
        {
            hardware = new HardwareInfo();
            hardware.Serial = new char[16];
            hardware.Wave = new double[EpConst.MAX_RAW_DATA_LENGTH];
            for (int i = 0; i < (int)FileConst.Max_Step; i++)
            {
                // Each step gets a 1024-byte name buffer; StepStart does not fill it.
                steps[i].Name = new byte[1024];
            }

            rawBuffer = new DataBlock("RawData", size, EpConst.MAX_RAW_DATA_LENGTH, 32);
            dataBuffer = new DataBlock("ProcessedData", size, EpConst.MAX_RAW_DATA_LENGTH, 32);
            Len = size;
            running = false;
        }

        /// <summary>
        /// Rewinds only the processed block, so recalculated results overwrite it from slot 0 while
        /// raw data stays.
        /// </summary>
        public void ReCalc()
        {
            dataBuffer.Reset();
        }

        /// <summary>
        /// Clears every step's start and end, so QueryStepTimes reports none until steps start
        /// again.
        /// </summary>
        public long RecipeStart()
        {
            recipeTicket = Ticket;
            for (int i = 0; i < steps.Length; i++)
            {
                steps[i].Ticket = 0;
                steps[i].EndTicket = 0;
            }
            return recipeTicket;
        }

        public void RecipeStop()
        {
        }

        /// <summary>
        /// An index outside the step table still becomes the current step and sets stepTicket, but
        /// nothing is stored in the table, and StepTrigger then stores nothing either.
        /// </summary>
        public long StepStart(int idx, string name)
        {
            running = true;
            stepTicket = Ticket;
            step = idx;
            if (step >= 0 && step < steps.Length)
                steps[idx].Ticket = stepTicket;

            return stepTicket;
        }

        public long StepStop()
        {
            running = false;
            return stepTicket;
        }

        /// <summary>
        /// Stores the given ticket as the end of the current step.
        /// </summary>
        public long StepTrigger(long ticket)
        {
            if (step >= 0 && step < steps.Length)
                steps[step].EndTicket = ticket;
            return ticket;
        }

        public void Write(ref RawDataItem item)
        {
            dataBuffer.Write(ref item);
        }

        public void Write(ref RawDataItem item, int index)
        {
            dataBuffer.Update(ref item, index);
        }

        /// <summary>
        /// Raw counts go to the raw block; the RawDataItem overloads go to the processed block.
        /// </summary>
        public void Write(ushort[] buffer, int counter, long ticket)
        {
            rawBuffer.Write(buffer, counter, ticket);
        }

        public RawDataItem ReadRawData()
        {
            return rawBuffer.Read();
        }

        public int ReadRawData(int idx, ref RawDataItem item)
        {
            return rawBuffer.Read(idx, 0, ref item);
        }

        public int ReadRawData(int idx, long ticket, ref RawDataItem item)
        {
            return rawBuffer.Read(idx, ticket, ref item);
        }

        public int ReadRawDataIgnoreError(int idx, long ticket, ref RawDataItem item)
        {
            return rawBuffer.Read(idx, ticket, ref item, true);
        }

        public RawDataItem Read()
        {
            return dataBuffer.Read();
        }

        public int Read(int idx, ref RawDataItem item)
        {
            return dataBuffer.Read(idx, 0, ref item);
        }

        public int ReadIgnoreError(int idx, ref RawDataItem item)
        {
            return dataBuffer.Read(idx, 0, ref item, true);
        }

        public int Read(int idx, long ticket, ref RawDataItem item)
        {
            return dataBuffer.Read(idx, ticket, ref item);
        }

        /// <summary>
        /// Copies waves.Length doubles, so the caller's array must not be longer than the stored
        /// wavelength table.
        /// </summary>
        public void QueryWaves(ref double[] waves)
        {
            lock (locker)
            {
                Buffer.BlockCopy(hardware.Wave, 0, waves, 0, waves.Length * 8);
            }
        }

        /// <summary>
        /// Scalars are copied, and Serial and Wave are copied by content into the caller's arrays,
        /// which must be at least as long.
        /// </summary>
        public void QueryHardware(ref HardwareInfo item)
        {
            item.Ver = hardware.Ver;
            item.Pixes = hardware.Pixes;
            item.FirstCoefficient = hardware.FirstCoefficient;
            item.SecondCoefficient = hardware.SecondCoefficient;
            item.ThirdCoefficient = hardware.ThirdCoefficient;
            item.Intercept = hardware.Intercept;
            item.IntegrationTime = hardware.IntegrationTime;
            item.SamplingTime = hardware.SamplingTime;
            Buffer.BlockCopy(hardware.Serial, 0, item.Serial, 0, hardware.Serial.Length * 2);
            Buffer.BlockCopy(hardware.Wave, 0, item.Wave, 0, hardware.Wave.Length * 8);
        }

        /// <summary>
        /// Serial and Wave keep references to the caller's arrays, so later changes to those arrays
        /// show up here.
        /// </summary>
        public void SetHardware(HardwareInfo item)
        {
            hardware.Ver = item.Ver;
            hardware.Pixes = item.Pixes;
            hardware.FirstCoefficient = item.FirstCoefficient;
            hardware.SecondCoefficient = item.SecondCoefficient;
            hardware.ThirdCoefficient = item.ThirdCoefficient;
            hardware.Intercept = item.Intercept;
            hardware.IntegrationTime = item.IntegrationTime;
            hardware.SamplingTime = item.SamplingTime;
            hardware.Serial = item.Serial;
            hardware.Wave = item.Wave;
        }

        public long QueryRecipeTime()
        {
            return recipeTicket;
        }

        public RawDataItem Query()
        {
            return Read();
        }

        public long QueryStepTime()
        {
            return stepTicket;
        }

        /// <summary>
        /// Out-of-range indices fall back to the current step's start.
        /// </summary>
        public long QueryStepTime(int idx)
        {
            if (idx >= 0 && idx < (int)FileConst.Max_Step)
            {
                return steps[idx].Ticket;
            }
            return stepTicket;
        }

        /// <summary>
        /// Stops at the first step with no start: if steps 0, 1 and 3 started, only two times are
        /// returned.
        /// </summary>
        public List<long> QueryStepTimes()
        {
            stepTickets.Clear();
            for (int i = 0; i < (int)FileConst.Max_Step; i++)
            {
                if (steps[i].Ticket == 0)
                    break;
                stepTickets.Add(steps[i].Ticket);
            }

            return stepTickets;
        }
    }

    /// <summary>
    /// Owns one DataBuffer per channel; Initialize must run before GetBuffer.
    /// </summary>
    public class BufferManager
    {
        private DataBuffer[] _buffers = null;

        public BufferManager()
        {
        }

        public void Initialize(int channels)
        {
            _buffers = new DataBuffer[channels];

            for (int i = 0; i < channels; i++)
            {
                _buffers[i] = new DataBuffer();
            }
        }

        public void Terminate()
        {
        }

        /// <summary>
        /// Returns null for a channel outside 0 to channels-1.
        /// </summary>
        public DataBuffer GetBuffer(int Channel)
        {
            if (Channel >= 0 && Channel < _buffers.Length)
                return _buffers[Channel];
            return null;
        }
    }
}
