/*
 * Declares an interface with no members, so it asks nothing of implementers.
 */
namespace LormeDor.ScoreboardWinService.Services
{
    public interface ICountScoreboardService
    {
    }
}
