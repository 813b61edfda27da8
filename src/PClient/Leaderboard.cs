namespace PClient
{
	/// <summary>
	/// Leaderboard.
	/// </summary>
	public class Leaderboard
	{
	}
}
