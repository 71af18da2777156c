/*
 * Names the two cooking places a cook message can target, stored as int values.
 */
namespace LormeDor.ScoreboardWinService.Models
{
    public enum CookingPlace : int
    {
        Bar = 0,
        Kitchen = 1
    }

}
