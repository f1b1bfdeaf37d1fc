/*
 * Runs a ModelDevice against the DataBuffer of its channel: each step writes a flat spectrum to
 * the buffer and then calls Monitor once. The fall model watches 410 to 420 nm with ALG_FALL_VALUE
 * at 500, and the spectra drop from 1000 to 200 at step 7, so the capture is expected at that
 * step's ticket. Each test uses its own channel because the buffers come from a shared
 * BufferManager.
 */
using System.Collections.Generic;
using EPCommon.Data;
using EPCommon.Model;
using EPCommon.Model.Scripts;
using EPInterface.Datas;
using Xunit;

namespace EPCommon.Tests
{
    public class ChannelTests
    {
        private readonly List<InfoEventArgs> events = new List<InfoEventArgs>();

        private static ScriptModelDefine FallModel()
        {
            // Built with true, the model already has a region and a formula at index 0, and these
            // are adjusted here.
            var model = new ScriptModelDefine(true);
            model.Regions[0].WaveMin = 410;
            model.Regions[0].WaveMax = 420;
            model.Regions[0].FilterTime = 0;
            model.Formulas[0].AlgorithmType = AlgorithmType.ALG_FALL_VALUE;
            model.Formulas[0].Endpoint = new EndpointItem { Threshold = 500 };
            return model;
        }

        private ModelDevice StartDevice(int channel)
        {
            var device = new ModelDevice("PM1", "EPD" + channel, "EPD", channel.ToString(), channel, (sender, e) => events.Add(e));
            device.Start(FallModel());
            return device;
        }

        private static void Feed(DataBuffer buffer, ModelDevice device, int first, int last)
        {
            long start = buffer.QueryStepTime();
            for (int k = first; k <= last; k++)
            {
                // Step k gets ticket start + 1000·k, so step 7, the first value below 500, lands
                // at start + 7000.
                buffer.Write(Host.Spectrum(k <= 6 ? 1000 : 200), k, start + 1000 * k);
                device.Monitor(false);
            }
        }

        [Fact]
        public void FallingBandIsCapturedOnItsChannel()
        {
            var buffer = Host.Channel(1);
            var device = StartDevice(1);
            long start = buffer.QueryStepTime();
            Feed(buffer, device, 1, 9);
            device.Stop();

            Assert.Contains(events, e => e.Type == EndPointFlag.DelayEnd);
            Assert.Contains(events, e => e.Type == EndPointFlag.Check);
            var capture = Assert.Single(events, e => e.Type == EndPointFlag.Capture);
            Assert.Equal(start + 7000, capture.Ticket);
            Assert.All(events, e => Assert.Equal(1, e.Channel));

            // Read returns the last item written, which is step 9.
            var item = buffer.Read();
            Assert.Equal(start + 9000, item.Ticket);
            Assert.Equal(1, item.RegionNum);
            // The region mean of a flat spectrum of 200 is 200, and with no filter time the trend
            // keeps that value.
            Assert.Equal(200, item.RegionData[0]);
            Assert.Equal(200, item.TrendData[0]);
        }

        [Fact]
        public void PausedChannelDoesNotCaptureUntilResumed()
        {
            var buffer = Host.Channel(2);
            var device = StartDevice(2);
            Feed(buffer, device, 1, 5);
            device.Pause();
            Feed(buffer, device, 6, 9);
            Assert.DoesNotContain(events, e => e.Type == EndPointFlag.Capture);

            device.Resume();
            // No spectra are written after Resume; the four Monitor calls alone produce exactly
            // one capture.
            for (int k = 6; k <= 9; k++)
                device.Monitor(false);
            Assert.Single(events, e => e.Type == EndPointFlag.Capture);
        }
    }
}
