/*
 * Polls a counting server for a count and shows it on the count scoreboards as one centered line
 * prefixed with the configured format text. The poll result is kept in _count. A failed poll
 * therefore resends the last good value, or the prefix followed by 0 before any success.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using NLog;
using Newtonsoft.Json;
using LormeDor.ScoreboardWinService.Models;
using LormeDor.ScoreboardWinService.ScoreboardCore;
using LormeDor.ScoreboardWinService.ScoreboardCore.Packets;
using LormeDor.ScoreboardWinService.ScoreboardCore.Packets.SetRstr;

namespace LormeDor.ScoreboardWinService.Services
{
    class CountScoreboardService : ICountScoreboardService
    {
        private static ILogger _logger = LogManager.GetCurrentClassLogger();
        private readonly IScoreboardSender _scoreboardSender;
        private Timer _syncTimer;
        private static Uri _baseUri = new Uri(Properties.Settings.Default.CountServer);
        private string _count = $"{Properties.Settings.Default.CountFormat}0";

        public CountScoreboardService(IScoreboardSender scoreboardSender)
        {
            _scoreboardSender = scoreboardSender;
            // The first poll runs after 5 seconds, then one runs every 2 seconds. A callback that
            // is still running does not keep the next one from starting.
            _syncTimer = new Timer(UpdateCallBack, null, 5000, 2000);
            _logger.Info("Count service initialized");
        }

        private void UpdateCallBack(object state)
        {
            // In relative resolution, "count" replaces the last segment of the base path, unless
            // that path ends with a slash, in which case it is appended.
            var reqUrl = new Uri(_baseUri, "count");
            _logger.Trace("Targer uri for counter is:{0}", reqUrl);
            var request = WebRequest.Create(reqUrl);
            request.Method = "GET";
            try
            {
                var response = request.GetResponse();
                using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                {
                    var json = sr.ReadToEnd();
                    var countResponse = JsonConvert.DeserializeObject<CountResponse>(json);
                    _logger.Trace($"Recieved count:{countResponse.Count}");
                    _count = $"{Properties.Settings.Default.CountFormat}{countResponse.Count}";
                }
            }
            // Any failure, a bad or empty body too, only skips this poll: an exception leaving a
            // timer callback would end the service. An error answer's response is closed here.
            catch (Exception exception)
            {
                (exception as WebException)?.Response?.Close();
                _logger.Error(exception, "Exception in count update callback");
            }

            // Sent after the try, so the display is refreshed on every tick whether or not the
            // poll succeeded.
            var packet = ConvertCurrentStateToRstrPacket();
            _scoreboardSender.SendPacketOnCountScoreboards(packet);
            _logger.Trace("Update count callback completed");
        }

        private SetRstrPacket ConvertCurrentStateToRstrPacket()
        {
            var message = new RstrMessage(0, _count, StringProfiles.StrCenter);
            return new SetRstrPacket(message, 0);
        }
    }
}
