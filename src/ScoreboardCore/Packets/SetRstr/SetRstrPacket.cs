/*
 * Builds the fixed 1052-byte UDP datagram that sets up to eight text rows on a scoreboard. The
 * layout is a 6-byte MAC, a command byte, a scoreboard type byte and a 4-byte message id in
 * BitConverter byte order. Then come eight row indexes, eight profile bytes, and one 128-byte
 * ASCII slot per message, with zero padding to the full length. The MAC starts as broadcast, and
 * ChangeMac can replace it before each ToDatagram call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;

namespace LormeDor.ScoreboardWinService.ScoreboardCore.Packets.SetRstr
{
    public class SetRstrPacket
    {
        private const int StringLength = 128;
        private const int DatagramLength = 1052;

        private ScCommand _command = ScCommand.SetRstr;
        private PhysicalAddress _mac;
        private readonly uint _messageId;
        private readonly IEnumerable<RstrMessage> _rstrMessages;
        private byte _scoreboardType = 0xFF;

        public SetRstrPacket(IEnumerable<RstrMessage> messages, uint messageId = 0)
        {
            if (messages == null)
                throw new ArgumentNullException();

            // The header has exactly eight index slots and eight profile slots, so no more than
            // eight messages can fit.
            if (messages.Count() > 8)
                throw new ArgumentException();

            _mac = PhysicalAddress.Parse("FF-FF-FF-FF-FF-FF");
            _messageId = messageId;
            _rstrMessages = messages;
        }

        /// <summary>
        /// This overload needs no count check because a single message always fits in the eight
        /// slots.
        /// </summary>
        public SetRstrPacket(RstrMessage message, uint messageId = 0)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            _mac = PhysicalAddress.Parse("FF-FF-FF-FF-FF-FF");
            _messageId = messageId;
            _rstrMessages = new[] { message };
        }


        /// <summary>
        /// This changes the packet in place, so a packet sent to several scoreboards keeps
        /// whichever MAC was set last.
        /// </summary>
        public void ChangeMac(PhysicalAddress mac)
        {
            if (mac == null)
            {
                throw new ArgumentNullException(nameof(mac));
            }

            _mac = mac;
        }

        public byte[] ToDatagram()
        {
            var dtg = new List<byte>(DatagramLength);

            dtg.AddRange(_mac.GetAddressBytes());
            dtg.Add((byte)_command);
            dtg.Add(_scoreboardType);
            dtg.AddRange(BitConverter.GetBytes(_messageId));
            var msgPacketsCnt = _rstrMessages.Count();

            foreach (var message in _rstrMessages)
                dtg.Add(message.StringIndex);

            // Unused index slots are padded with 0xFF so that the profile block always starts at
            // byte 20 (6+1+1+4+8); with 3 messages, 5 padding bytes are added here.
            for (var i = 0; i < 8 - msgPacketsCnt; i++)
                dtg.Add(0xFF);

            foreach (var message in _rstrMessages)
                dtg.Add((byte)message.StringProfile);

            // Unused profile slots get StrNone, so the text slots always start at byte 28.
            for (var i = 0; i < 8 - msgPacketsCnt; i++)
                dtg.Add((byte)StringProfiles.StrNone);

            foreach (var message in _rstrMessages)
            {
                var msg = new List<byte>(StringLength);
                // ASCII encoding turns non-ASCII characters into '?'. A null Value gives an empty row;
                // text longer than the slot is cut to its 128 bytes.
                var enc = Encoding.ASCII.GetBytes(message.Value ?? "");
                msg.AddRange(enc.Take(StringLength));
                for (var i = msg.Count; i < StringLength; i++)
                    msg.Add(0x00);

                dtg.AddRange(msg);
            }

            // The 28-byte header plus eight 128-byte slots fills exactly 1052 bytes; with 3
            // messages the content is 28+384=412 bytes and 640 zero bytes follow.
            for (var i = dtg.Count; i < DatagramLength; i++)
                dtg.Add(0x00);

            return dtg.ToArray();
        }
    }
}
