using Parse;
using System.Threading.Tasks;

namespace PClient.Internal
{
	/// <summary>
	/// Data that a leaderboard writes into its ParseObject.
	/// </summary>
	public interface IParseBase
	{
		/// <summary>
		/// Fills a new row.
		/// </summary>
		void ToParseObject(ParseObject po);

		Task FromParseObject(ParseObject po);

		/// <summary>
		/// Changes the row already saved.
		/// </summary>
		void UpdateParseObject(ParseObject po);
	}
}
