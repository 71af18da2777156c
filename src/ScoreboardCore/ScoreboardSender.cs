/*
 * Sends SetRstr packets over one UDP socket that is bound to a fixed local port on all interfaces.
 * For each scoreboard in the chosen group, it stamps the packet with that board's MAC, rebuilds
 * the datagram and sends it to the board's IP and port. The same packet object is therefore
 * changed on each pass of the loop. Disposing the sender closes the socket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using LormeDor.ScoreboardWinService.ScoreboardCore.Packets.SetRstr;
using NLog;
using ILogger = NLog.ILogger;

namespace LormeDor.ScoreboardWinService.ScoreboardCore
{
    class ScoreboardSender : IDisposable, IScoreboardSender
    {
        private static ILogger _logger = LogManager.GetCurrentClassLogger();

        private readonly IEnumerable<Scoreboard> _cookScoreboards;
        private readonly IEnumerable<Scoreboard> _countScoreboards;
        private readonly Socket _socket;

        public ScoreboardSender(int senderPort, IEnumerable<Scoreboard> cookScoreboards,
            IEnumerable<Scoreboard> countScoreboards)
        {
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // Binding throws a SocketException if the port is already in use, so construction
            // fails in that case.
            _socket.Bind(new IPEndPoint(IPAddress.Any, senderPort));
            _cookScoreboards = cookScoreboards;
            _countScoreboards = countScoreboards;
            _logger.Info("Scoreboard sender initialized");
        }

        public void Dispose()
        {
            _socket?.Dispose();
        }

        public void SendPacketOnCookScoreboards(SetRstrPacket packet)
        {
            foreach (var cookScoreboard in _cookScoreboards)
            {
                // The MAC must be set before ToDatagram because it forms the first six bytes;
                // after the loop the caller's packet keeps the last board's MAC.
                packet.ChangeMac(cookScoreboard.Mac);
                var data = packet.ToDatagram();
                var endpoint = new IPEndPoint(cookScoreboard.Ip, cookScoreboard.Port);
                _socket.SendTo(data, endpoint);
            }
        }

        public void SendPacketOnCountScoreboards(SetRstrPacket packet)
        {
            foreach (var countScoreboard in _countScoreboards)
            {
                // Same per-board sequence as the cook group, so each count board gets a datagram
                // addressed to its own MAC.
                packet.ChangeMac(countScoreboard.Mac);
                var data = packet.ToDatagram();
                var endpoint = new IPEndPoint(countScoreboard.Ip, countScoreboard.Port);
                _socket.SendTo(data, endpoint);
            }
        }
    }
}
