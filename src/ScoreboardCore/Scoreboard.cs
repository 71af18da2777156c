/*
 * Holds one display's network endpoint. The constructor parses the IP and MAC text at once, so a
 * malformed value throws before the object exists.
 */
using System.Net;
using System.Net.NetworkInformation;

namespace LormeDor.ScoreboardWinService.ScoreboardCore
{
    public class Scoreboard
    {
        public Scoreboard(string ip, string mac, int port)
        {
            Ip = IPAddress.Parse(ip);
            Mac = PhysicalAddress.Parse(mac);
            Port = port;
        }

        public IPAddress Ip { get; private set; }
        public PhysicalAddress Mac { get; private set; }
        public int Port { get; private set; }
    }
}
