namespace PClient
{
	/// <summary>
	/// Leaderboard type; its name is the column that holds the week string or the stage key.
	/// </summary>
	public enum LeaderboardType
	{
		Week,
		Total
	}
}
