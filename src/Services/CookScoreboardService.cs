/*
 * Keeps two ordered lists of pending order messages, one for the bar and one for the kitchen, and
 * mirrors them onto the cook scoreboards. Request threads add orders at the front and remove them
 * by id. Each change, as well as a timer every 10 seconds, starts a sync that drops expired
 * orders, logs both lists and sends three row packets through the shared sender. All list access
 * goes through one lock object shared by the timer, request threads and sync tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using LormeDor.ScoreboardWinService.Models;
using LormeDor.ScoreboardWinService.ScoreboardCore;
using LormeDor.ScoreboardWinService.ScoreboardCore.Packets;
using LormeDor.ScoreboardWinService.ScoreboardCore.Packets.SetRstr;

namespace LormeDor.ScoreboardWinService.Services
{
    class CookScoreboardService : ICookScoreboardService
    {
        private static ILogger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Rows per area on the display. Shorter lists are padded with empty rows, and longer ones
        /// are cut when the packets are built.
        /// </summary>
        private const int ScoreboardLength = 10;
        private readonly LinkedList<RstrState> _bar = new LinkedList<RstrState>();
        private readonly LinkedList<RstrState> _kitchen = new LinkedList<RstrState>();
        private readonly IScoreboardSender _sender;
        private Timer _syncTimer;
        private readonly object _locker = new object();

        public CookScoreboardService(IScoreboardSender sender)
        {
            _sender = sender;
            // Due time 0 and period 10000 ms: the first sync runs at once, then every 10 seconds
            // even when no order changes.
            _syncTimer = new Timer(SyncCurrentStateWithScoreboards, null, 0, 10000);
            _logger.Info("Cook service initialized");
        }
        public RstrState QueueMessage(string message, CookingPlace place)
        {
            var state = new RstrState(message, place);
            // New orders go to the front, so the newest one takes row 0. Any other CookingPlace
            // value throws before a sync is started.
            switch (place)
            {
                case CookingPlace.Bar:
                    lock (_locker) 
                        _bar.AddFirst(state);
                    break;
                case CookingPlace.Kitchen:
                    lock (_locker) 
                        _kitchen.AddFirst(state);
                    break;
                default:
                    throw new NotImplementedException();
            }
            // The sync runs on a separate task, so the HTTP reply does not wait for the packets to
            // be sent.
            new Task(() => SyncCurrentStateWithScoreboards(null)).Start();
            return state;
        }

        private void SyncCurrentStateWithScoreboards(object state)
        {
            // DeleteOldCells takes the same lock again inside. A Monitor lock is reentrant for the
            // thread holding it, so this does not block.
            lock (_locker)
                DeleteOldCells();
            var sb = new StringBuilder();
            sb.Append("Current state of bar is: ");
            // Copied under the lock, as request threads change the lists while this runs.
            lock (_locker)
                _bar.ToList().ForEach(c => sb.Append(c.Message + " "));
            sb.AppendLine("");
            sb.Append("Current state of kitchen is is: ");
            lock (_locker)
                _kitchen.ToList().ForEach(c => sb.Append(c.Message + " "));
            _logger.Trace(() => sb.ToString());
            var packets = ConvertCurrentStateToRstrPackets();
            foreach (var packet in packets)
                _sender.SendPacketOnCookScoreboards(packet);
        }

        private void DeleteOldCells()
        {
            // An order expires once its DeletionTime is earlier than the current local time.
            // Expired items are collected into a list first, because a LinkedList cannot be
            // changed while it is being enumerated.
            var oldBars = _bar.Where(c => c.DeletionTime < DateTime.Now).ToList();
            if (oldBars.Any())
            {
                lock (_locker)
                {
                    foreach (var rstrState in oldBars)
                    {
                        _logger.Info("Removing from bar old order " + rstrState.Message);
                        _bar.Remove(rstrState);
                    }
                }
            }
            var oldKitchens = _kitchen.Where(c => c.DeletionTime < DateTime.Now).ToList();
            if (oldKitchens.Any())
            {
                lock (_locker)
                {
                    foreach (var rstrState in oldKitchens)
                    {
                        _logger.Info("Removing from kitchen old order " + rstrState.Message);
                        _kitchen.Remove(rstrState);
                    }
                }
            }
        }

        private IEnumerable<SetRstrPacket> ConvertCurrentStateToRstrPackets()
        {
            var barMessages = new List<RstrMessage>(ScoreboardLength);
            int row = 0;
            lock (_locker)
            {
                foreach (var state in _bar)
                {
                    // Bar rows take even indices and kitchen rows take odd ones, so the two areas
                    // interleave: bar row 3 is index 6, and kitchen row 3 is index 7.
                    var index = (byte)(row * 2);
                    var message = new RstrMessage(index, state.Message, StringProfiles.StrCenter);
                    barMessages.Add(message);
                    row++;
                }
            }
            // Padding up to ScoreboardLength blanks rows whose orders were removed. With 3 bar
            // orders, indices 6 to 18 get empty text.
            for (int i = row; i < ScoreboardLength; i++)
            {
                var index = (byte)(i * 2);
                var message = new RstrMessage(index, "", StringProfiles.StrCenter);
                barMessages.Add(message);
            }
            var kitchenMessages = new List<RstrMessage>(ScoreboardLength);
            row = 0;
            lock (_locker)
            {
                foreach (var state in _kitchen)
                {
                    var index = (byte)(row * 2 + 1);
                    var message = new RstrMessage(index, state.Message, StringProfiles.StrCenter);
                    kitchenMessages.Add(message);
                    row++;
                }
            }
            
            for (int i = row; i < ScoreboardLength; i++)
            {
                var index = (byte)(i * 2 + 1);
                var message = new RstrMessage(index, "", StringProfiles.StrCenter);
                kitchenMessages.Add(message);
            }

            // The 20 rows are split into three packets of at most eight messages. The first holds
            // bar indices 0 to 14, the second kitchen indices 1 to 15, and the third bar 16 and 18
            // with kitchen 17 and 19. Orders past the tenth in an area are dropped here and never
            // shown.
            var barFirstPacket = new SetRstrPacket(barMessages.Take(8), 0);
            var kitchenFirstPacket = new SetRstrPacket(kitchenMessages.Take(8), 0);
            var secondPacket = barMessages.Skip(8).Take(2).ToList();
            secondPacket.AddRange(kitchenMessages.Skip(8).Take(2));
            var packets = new List<SetRstrPacket>(3);
            packets.Add(barFirstPacket);
            packets.Add(kitchenFirstPacket);
            packets.Add(new SetRstrPacket(secondPacket, 0));
            return packets;
        }

        /// <summary>
        /// The id is looked up in both lists. The sync starts whether or not it was found, so an
        /// unknown id just causes a resend.
        /// </summary>
        public void DequeueMessage(Guid id)
        {
            // Searched under the lock too, as other threads add and remove orders meanwhile.
            RstrState bar;
            lock (_locker)
                bar = _bar.FirstOrDefault(c => c.Id == id);
            if (bar != null)
            {
                lock (_locker)
                {
                    _bar.Remove(bar);
                    _logger.Info($"Removed message {bar.Message} from {bar.CookingPlace} by id: {bar.Id}");
                }
            }
            RstrState kitchen;
            lock (_locker)
                kitchen = _kitchen.FirstOrDefault(c => c.Id == id);
            if (kitchen != null)
            {
                lock (_locker)
                {
                    _kitchen.Remove(kitchen);
                    _logger.Info($"Removed message {kitchen.Message} from {kitchen.CookingPlace} by id: {kitchen.Id}");
                }
            }
            new Task(() => SyncCurrentStateWithScoreboards(null)).Start();
        }
    }
}
