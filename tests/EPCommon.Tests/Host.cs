/*
 * Plays the host side of the tests: eight channel buffers, plus flat spectra and raw items over a
 * wavelength axis of 200 nm plus the pixel index.
 */
using System.Linq;
using EPCommon.Data;
using EPInterface.Data;
using Torrozo.Core.Util;

namespace EPCommon.Tests
{
    /// <summary>
    /// Plays the host's part: one spectrometer per channel, 1024 pixels from 200 nm, 1 nm apart
    /// </summary>
    public static class Host
    {
        static Host()
        {
            // The static constructor runs before any Host member is used, so BufferManager has its
            // eight buffers before a test asks for one.
            Singleton<BufferManager>.Instance.Initialize(8);
        }

        public static double[] Waves()
        {
            return Enumerable.Range(0, EpConst.MAX_RAW_DATA_LENGTH).Select(i => 200.0 + i).ToArray();
        }

        public static DataBuffer Channel(int channel)
        {
            var buffer = Singleton<BufferManager>.Instance.GetBuffer(channel);
            buffer.SetHardware(new HardwareInfo { Serial = new char[16], Wave = Waves() });
            // Every call sets the hardware again and starts step 0, named Main Etch.
            buffer.StepStart(0, "Main Etch");
            return buffer;
        }

        public static ushort[] Spectrum(int value)
        {
            return Enumerable.Repeat((ushort)value, EpConst.MAX_RAW_DATA_LENGTH).ToArray();
        }

        public static RawDataItem Item(int value = 0, long ticket = 0)
        {
            // Items have room for 32 region and 32 trend values; a default call gives zeros at
            // ticket 0.
            return new RawDataItem { RawData = Spectrum(value), RegionData = new double[32], TrendData = new double[32], Ticket = ticket };
        }
    }
}
