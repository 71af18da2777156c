/*
 * Checks the bytes SetRstrPacket.ToDatagram lays out and what its constructor rejects. Per the
 * asserts, the 1052-byte datagram holds a 6-byte MAC, the command byte, 0xFF, a 4-byte value
 * lowest byte first, eight row slots, eight profile bytes, then eight zero-padded 128-byte ASCII
 * text fields.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using LormeDor.ScoreboardWinService.ScoreboardCore.Packets;
using LormeDor.ScoreboardWinService.ScoreboardCore.Packets.SetRstr;
using Xunit;

namespace LormeDor.ScoreboardWinService.Tests
{
    public class SetRstrPacketTests
    {
        [Fact]
        public void ToDatagram_LaysOutHeaderSlotsAndPaddedText()
        {
            var packet = new SetRstrPacket(new[]
            {
                new RstrMessage(4, "A12", StringProfiles.StrCenter),
                new RstrMessage(9, "Bé", StringProfiles.StrLeft)
            }, 0x01020304);
            packet.ChangeMac(PhysicalAddress.Parse("00-11-22-33-44-55"));

            var dtg = packet.ToDatagram();

            Assert.Equal(1052, dtg.Length);
            Assert.Equal(new byte[] { 0x00, 0x11, 0x22, 0x33, 0x44, 0x55, (byte)ScCommand.SetRstr, 0xFF, 0x04, 0x03, 0x02, 0x01 }, dtg.Take(12));
            // Rows 4 and 9 fill the first two slots; unused slots hold 0xFF.
            Assert.Equal(new byte[] { 4, 9, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF }, dtg.Skip(12).Take(8));
            // StrCenter gives 0x02 and StrLeft 0x01; unused slots give 0.
            Assert.Equal(new byte[] { 0x02, 0x01, 0, 0, 0, 0, 0, 0 }, dtg.Skip(20).Take(8));
            Assert.Equal("A12", Encoding.ASCII.GetString(dtg, 28, 3));
            Assert.All(dtg.Skip(31).Take(125), b => Assert.Equal(0, b));
            // Text for slot i starts at 28 + i × 128; é is not ASCII and becomes '?'.
            Assert.Equal("B?", Encoding.ASCII.GetString(dtg, 28 + 128, 2));
            Assert.All(dtg.Skip(28 + 256), b => Assert.Equal(0, b));
        }

        [Fact]
        public void ToDatagram_CutsALongMessageToItsSlot()
        {
            var dtg = new SetRstrPacket(new[]
            {
                new RstrMessage(0, new string('L', 200), StringProfiles.StrCenter),
                new RstrMessage(2, "B", StringProfiles.StrCenter)
            }).ToDatagram();

            Assert.Equal(1052, dtg.Length);
            // 200 characters are cut to 128, so slot 1's field at byte 156 starts clean.
            Assert.Equal(new string('L', 128), Encoding.ASCII.GetString(dtg, 28, 128));
            Assert.Equal("B", Encoding.ASCII.GetString(dtg, 28 + 128, 1));
            Assert.All(dtg.Skip(28 + 129), b => Assert.Equal(0, b));
        }

        [Fact]
        public void ToDatagram_GivesAnEmptyRowForAMissingMessage()
        {
            // A null text still takes slot 0 for row 0, with a field of zeros.
            var dtg = new SetRstrPacket(new RstrMessage(0, null, StringProfiles.StrCenter)).ToDatagram();

            Assert.Equal(0, dtg[12]);
            Assert.All(dtg.Skip(28), b => Assert.Equal(0, b));
        }

        [Fact]
        public void Constructor_RejectsMoreThanEightOrNoMessages()
        {
            var nine = Enumerable.Range(0, 9).Select(i => new RstrMessage((byte)i, "x", StringProfiles.StrCenter));

            Assert.Throws<ArgumentException>(() => new SetRstrPacket(nine));
            // The casts pick the array and the single-message constructors, each of which throws
            // on null.
            Assert.Throws<ArgumentNullException>(() => new SetRstrPacket((RstrMessage[])null));
            Assert.Throws<ArgumentNullException>(() => new SetRstrPacket((RstrMessage)null));
        }
    }
}
