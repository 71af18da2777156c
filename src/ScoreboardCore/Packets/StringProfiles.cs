/*
 * Byte codes written into a SetRstr packet's profile slots; StrNone also fills the profile slots
 * of rows that are not used.
 */
using System;

namespace LormeDor.ScoreboardWinService.ScoreboardCore.Packets
{
    public enum StringProfiles : byte
    {
        StrNone = 0x00,
        StrLeft = 0x01,
        StrCenter = 0x02,
        StrRight = 0x03,
        StrLscroll = 0x04,
        StrCscroll = 0x05,
        StrRscroll = 0x06,
        StrLow = 0x07,
        StrMedium = 0x08,
        StrHigh = 0x09,
        [Obsolete]
        StrSpeed = 0x0A
    }

}
