using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using LormeDor.ScoreboardWinService.ScoreboardCore;
using LormeDor.ScoreboardWinService.ScoreboardCore.Packets.SetRstr;
using Xunit;

namespace LormeDor.ScoreboardWinService.Tests
{
    /// <summary>
    /// A board as the tests see it: the datagrams sent to it, and the rows that they set.
    /// </summary>
    public class Board
    {
        private readonly List<byte[]> _received = new List<byte[]>();

        public void Receive(byte[] datagram)
        {
            lock (_received)
                _received.Add(datagram);
        }

        public List<byte[]> Received
        {
            get { lock (_received) return _received.ToList(); }
        }

        /// <summary>
        /// Waits until the rows set by the datagrams from index <paramref name="from"/> on (at most
        /// <paramref name="count"/> of them) satisfy <paramref name="shown"/>, and returns them.
        /// </summary>
        public Dictionary<int, string> WaitFor(Func<Dictionary<int, string>, bool> shown, int from = 0, int count = int.MaxValue)
        {
            var rows = new Dictionary<int, string>();
            for (var waited = 0; waited < 20000; waited += 50)
            {
                rows = new Dictionary<int, string>();
                foreach (var datagram in Received.Skip(from).Take(count))
                {
                    for (var slot = 0; slot < 8; slot++)
                    {
                        if (datagram[12 + slot] != 0xFF)
                            rows[datagram[12 + slot]] = Encoding.ASCII.GetString(datagram, 28 + slot * 128, 128).TrimEnd('\0');
                    }
                }
                if (rows.Count > 0 && shown(rows))
                    return rows;
                Thread.Sleep(50);
            }
            Assert.Fail("The board never showed the expected rows; it shows: " + string.Join(" | ", rows.OrderBy(r => r.Key)));
            return rows;
        }
    }

    public class RecordingSender : IScoreboardSender
    {
        public readonly Board CookBoard = new Board();

        public void SendPacketOnCookScoreboards(SetRstrPacket packet)
        {
            CookBoard.Receive(packet.ToDatagram());
        }

        public void SendPacketOnCountScoreboards(SetRstrPacket packet)
        {
        }
    }
}
