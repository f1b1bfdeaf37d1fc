/*
 * Declares the read contract for a data file: header, hardware info, step table, count and
 * position, plus model text and item reads.
 */
using EPInterface.Data;
using System.IO;

namespace EPCommon.File
{
    public interface IReader
    {
        FileHeader Header { get; }
        HardwareInfo HWInfo { get; }
        StepInfo[] Steps { get; }
        long Count { get; }
        long Position { get; }
        string ReadModel();
        /// <summary>
        /// Fills the caller's item in place through ref and returns a success flag.
        /// </summary>
        bool ReadData(ref RawDataItem item);
        void Close();
    }
}
