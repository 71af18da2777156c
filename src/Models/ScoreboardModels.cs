/*
 * Plain data models for scoreboard requests and for the state of a queued cook message.
 */
namespace LormeDor.ScoreboardWinService.Models 
{
	public class CountResponse
	{
		public int Count { get; set; }
	}

	public class ScoreboardCookMessage
	{
		public string Message { get; set; }
		public CookingPlace CookingPlace { get; set; }
	}

	public class RstrState
	{
		public RstrState()
		{
			
		}

		public RstrState(string message, CookingPlace place)
		{
			CookingPlace = place;
			// The expiry is the creation time plus the configured hide timeout, and Id is a fresh
			// Guid; the parameterless constructor leaves Id empty and DeletionTime at its default.
			DeletionTime = System.DateTime.Now + Properties.Settings.Default.HideOrderTimeout;
			Id = System.Guid.NewGuid();
			Message = message;
		}

		public System.Guid Id { get; set; }
		public System.DateTime DeletionTime { get; set; }
		public CookingPlace CookingPlace { get; set; }
		public string Message { get; set; }
	}
}
