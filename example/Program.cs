/*
 * Runs one channel offline from two files: an XML model and a CSV whose first row holds the pixel
 * wavelengths and whose later rows are spectra. Buffer slot 0 is created and given those
 * wavelengths, and its step is started before the ModelDevice is built and started. Each spectrum
 * is then written to the buffer, Monitor is called, and the item read back is printed. The printed
 * time is the offset from the ticket returned by StepStart.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using EPCommon;
using EPCommon.Data;
using EPCommon.Model;
using EPCommon.Model.Scripts;
using EPInterface.Data;
using Torrozo.Core.Util;

namespace Example
{
    /// <summary>
    /// Plays the host: feeds a recorded spectra file to one channel and prints what comes back
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Wrong usage exits with 2 and unreadable input with 1, so a caller can tell the two
            // apart.
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: example <model.xml> <spectra.csv>");
                return 2;
            }

            ScriptModelDefine model;
            double[] waves = new double[EpConst.MAX_RAW_DATA_LENGTH];
            ushort[][] spectra;
            try
            {
                model = (ScriptModelDefine)ObjectSerializer.DeserializeObjectFromXml(File.ReadAllText(args[0]), typeof(ScriptModelDefine));
                // Blank lines are dropped and every value is parsed with the invariant culture, so
                // "1.5" reads the same on any machine.
                var rows = File.ReadAllLines(args[1]).Where(line => line.Trim().Length > 0)
                    .Select(line => line.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray()).ToArray();
                // An empty file or a row longer than MAX_RAW_DATA_LENGTH throws here and ends with
                // exit code 1; unused wavelength slots stay 0.
                Array.Copy(rows[0], waves, rows[0].Length);
                spectra = rows.Skip(1).Select(row =>
                {
                    var spectrum = new ushort[EpConst.MAX_RAW_DATA_LENGTH];
                    // The cast drops the fraction, so 1234.7 becomes 1234.
                    Array.Copy(row.Select(v => (ushort)v).ToArray(), spectrum, row.Length);
                    return spectrum;
                }).ToArray();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"Cannot read {string.Join(" / ", args)}: {ex.Message}");
                return 1;
            }

            Singleton<BufferManager>.Instance.Initialize(1);
            var buffer = Singleton<BufferManager>.Instance.GetBuffer(0);
            buffer.SetHardware(new HardwareInfo { Serial = new char[16], Wave = waves });
            long start = buffer.StepStart(0, model.Name);

            var device = new ModelDevice("PM1", "EPD1", "EPD 1", "1", 0, (sender, e) => Console.WriteLine($"[{e.Type}] {e.Info}"));
            device.Start(model);
            for (int k = 0; k < spectra.Length; k++)
            {
                // Sleeping for the model's integration time spaces the spectra like live
                // acquisition.
                Thread.Sleep(model.Param.IntegrationTime);
                buffer.Write(spectra[k], k, buffer.Ticket);
                device.Monitor(false);

                var item = buffer.Read();
                Console.WriteLine($"{item.Ticket - start,6} ms  regions {Values(item.RegionData, item.RegionNum)}  formulas {Values(item.TrendData, item.TrendNum)}");
            }
            device.Stop();
            return 0;
        }

        /// <summary>
        /// Formats the first count values with one decimal, so {2.46, 7} with count 1 gives "2.5".
        /// </summary>
        private static string Values(double[] data, int count)
        {
            return string.Join(" ", data.Take(count).Select(v => v.ToString("F1", CultureInfo.InvariantCulture)));
        }
    }
}
