using System.Linq;
using Xunit;

namespace EPCommon.Tests
{
    public class BufferTests
    {
        /// <summary>
        /// Blocks carry value 100k and ticket 10k. ReadRawData fills item with the first block
        /// after ticket 15 and returns its position. Passing that position back reads the next
        /// block. At the end, the same position comes back.
        /// </summary>
        [Fact]
        public void RawSpectraAreReadInOrderAfterTheTicket()
        {
            var buffer = Host.Channel(4);
            for (int k = 1; k <= 3; k++)
                buffer.Write(Host.Spectrum(100 * k), k, 10 * k);

            var item = Host.Item();
            int index = buffer.ReadRawData(0, 15, ref item);
            Assert.Equal(2, index);
            Assert.Equal(20, item.Ticket);
            Assert.Equal(200, item.RawData[0]);
            index = buffer.ReadRawData(index, 15, ref item);
            Assert.Equal(30, item.Ticket);
            Assert.Equal(index, buffer.ReadRawData(index, 15, ref item));
        }

        [Fact]
        public void SpectrumWithThousandZeroPixelsIsSkippedUnlessIgnored()
        {
            // With 1024 pixels, 24 lit pixels leave 1000 at zero, which ReadRawData skips. 25 lit
            // pixels leave 999, which it reads. ReadRawDataIgnoreError reads both.
            var buffer = Host.Channel(5);
            var spectrum = new ushort[EpConst.MAX_RAW_DATA_LENGTH];
            for (int i = 0; i < 24; i++)
                spectrum[i] = 500;
            buffer.Write(spectrum, 1, 10);
            spectrum[24] = 500;
            buffer.Write(spectrum, 2, 20);

            var item = Host.Item();
            Assert.Equal(2, buffer.ReadRawData(0, 0, ref item));
            Assert.Equal(20, item.Ticket);
            Assert.Equal(1, buffer.ReadRawDataIgnoreError(0, 0, ref item));
            Assert.Equal(10, item.Ticket);
        }

        [Fact]
        public void ProcessedBlockIsUpdatedInPlaceAndRewrittenAfterReCalc()
        {
            var buffer = Host.Channel(6);
            for (int k = 1; k <= 2; k++)
            {
                var written = Host.Item(k, 10 * k);
                buffer.Write(ref written);
            }
            var update = Host.Item(7, 15);
            // Writing at position 0 replaces the first block in place. Read(0) then sees ticket 15
            // as the only block.
            buffer.Write(ref update, 0);

            var item = Host.Item();
            Assert.Equal(1, buffer.Read(0, ref item));
            Assert.Equal(15, item.Ticket);

            // After ReCalc, the next write starts again at block 0, and Read() returns that newest
            // block.
            buffer.ReCalc();
            var again = Host.Item(9, 30);
            buffer.Write(ref again);
            Assert.Equal(1, buffer.Read(0, ref item));
            Assert.Equal(30, item.Ticket);
            Assert.Equal(30, buffer.Read().Ticket);
        }

        [Fact]
        public void StepStartTimesAreKeptPerStep()
        {
            var buffer = Host.Channel(7);
            // StepStart returns the start time. QueryStepTimes lists step 0 (from Host.Channel)
            // and then step 1.
            long second = buffer.StepStart(1, "Over Etch");

            Assert.Equal(second, buffer.QueryStepTime());
            Assert.Equal(second, buffer.QueryStepTime(1));
            Assert.Equal(new[] { buffer.QueryStepTime(0), second }, buffer.QueryStepTimes().ToArray());

            // RecipeStart clears the step times, so only the new step 0 remains.
            buffer.RecipeStart();
            Assert.Equal(new[] { buffer.StepStart(0, "Main Etch") }, buffer.QueryStepTimes().ToArray());
        }
    }
}
