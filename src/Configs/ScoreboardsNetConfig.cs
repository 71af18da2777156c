/*
 * Holds the network targets for two scoreboard groups, where each entry gives an IP, a MAC and a
 * UDP port.
 */
using System.Collections.Generic;

namespace LormeDor.ScoreboardWinService.Configs
{
	public class ScoreboardsNetConfig
	{
		public List<ScoreboardNetInfo> CookScoreboards { get; set; }
		public List<ScoreboardNetInfo> CountScoreboards { get; set; }
	}

	public class ScoreboardNetInfo
    {
		public string Ip { get; set; }
		public string Mac { get; set; }
		public int Port { get; set; }
	}
}
