/*
 * Immutable description of one text row in a SetRstr packet: its row index, its display profile
 * and the text that the packet encodes as ASCII.
 */
namespace LormeDor.ScoreboardWinService.ScoreboardCore.Packets.SetRstr
{
    public class RstrMessage
    {
        public readonly byte StringIndex;
        public readonly StringProfiles StringProfile;
        public readonly string Value;

        public RstrMessage(byte stringIndex, string value, StringProfiles stringProfile)
        {
            Value = value;
            StringProfile = stringProfile;
            StringIndex = stringIndex;
        }
    }
}
