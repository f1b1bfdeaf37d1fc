/*
 * Drives capture for one channel, using that channel's DataBuffer from the BufferManager singleton
 * and a ScriptModel worker. Start seeds the worker with the buffer's step time and wave table.
 * Monitor is then polled to pull new raw data, let the worker process it while capturing, and
 * write the item back to the buffer. Pause and Resume toggle capture without stopping the worker.
 */
using Torrozo.Core.RT.Log;
using Torrozo.Core.RT.Device;
using EPInterface;
using EPInterface.Data;
using System;
using Torrozo.Core.Util;
using EPCommon.Model.Scripts;
using EPCommon.Data;

namespace EPCommon.Model
{
    public class ModelDevice : BaseDevice, IModelDevice
    {
        /// <summary>
        /// This lock is static, so every ModelDevice instance shares the same one.
        /// </summary>
        private static object locker = new object();

        private RawDataItem rawDataItem;
        private ushort[] data = null;
        private double[] waves = null;

        private DataBuffer buffer = null;

        private IModel worker = null;
        private int index = 0;
        private long startTicket = 0;
        private bool capture = false;

        public ModelDevice():base("","","","")
        {

        }

        /// <summary>
        /// Only this constructor sets buffer and worker, which Start, Stop and Monitor use.
        /// </summary>
        public ModelDevice(string module, string name, string display, string id, int channel, EventHandler notify)
            : base(module, name, display, id)
        {
            Module = module;
            data = new ushort[EpConst.MAX_RAW_DATA_LENGTH];
            waves =new double[EpConst.MAX_RAW_DATA_LENGTH];
            rawDataItem = new RawDataItem();
            rawDataItem.RawData = new ushort[EpConst.MAX_RAW_DATA_LENGTH];
            rawDataItem.RegionData = new double[32];
            rawDataItem.TrendData = new double[32];

            buffer = Singleton<BufferManager>.Instance.GetBuffer(channel);
            worker = new ScriptModel(channel, notify);
        }

        public void SetRawDataBuffer(ushort[] pBuffer, int nCount)
        {
            // The count is in ushort elements while BlockCopy takes bytes, hence nCount * 2; for
            // example, 1024 values copy 2048 bytes.
            lock(locker)
                Buffer.BlockCopy(pBuffer, 0, data, 0, nCount * 2);
        }

        public void Start(object obj)
        {
            startTicket = buffer.QueryStepTime();
            buffer.QueryWaves(ref waves);

            worker.Start(startTicket, obj, waves);
            capture = true;
        }

        public void Stop()
        {
            startTicket = 0;
            capture = false;
            worker.Stop();
        }

        public void Pause()
        {
            capture = false;
        }

        public void Resume()
        {
            // Timing restarts from the buffer's current Ticket, not from the step time that Start
            // uses.
            startTicket = GetTickCount();
            capture = true;
        }

        public bool Monitor(bool monitor)
        {
            if (!capture && !monitor)
                return false;

            int ret = buffer.ReadRawData(index, startTicket, ref rawDataItem);
            // An unchanged position means there is no new data. Otherwise the item is written back
            // even when not capturing, and the call then reports a change. For example, with index
            // 0 and a read returning 5, the item is processed and written, and index becomes 5.
            if (ret != index)
            {
                bool change = true;
                if (capture)
                    change = worker.Monitor(ref rawDataItem);
 
                buffer.Write(ref rawDataItem);
                index = ret;       

                return change;
            }

            return false;
        }

        private long GetTickCount()
        {
            return buffer.Ticket;
        }
    }
}
