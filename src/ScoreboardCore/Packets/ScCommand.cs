namespace LormeDor.ScoreboardWinService.ScoreboardCore.Packets
{
    /// <summary>
    /// Command byte written into the packet header; each value must match the boards' command code.
    /// </summary>
    public enum ScCommand : byte
    {
        SetRstr = 0x01
    }
}
