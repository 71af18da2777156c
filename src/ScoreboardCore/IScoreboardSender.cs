/*
 * Contract for sending one SetRstr packet to every scoreboard of the cook group or of the count
 * group.
 */
using LormeDor.ScoreboardWinService.ScoreboardCore.Packets.SetRstr;
using LormeDor.ScoreboardWinService.Services;

namespace LormeDor.ScoreboardWinService.ScoreboardCore
{
    public interface IScoreboardSender
    {
        void SendPacketOnCookScoreboards(SetRstrPacket packet);
        void SendPacketOnCountScoreboards(SetRstrPacket packet);
    }
}
