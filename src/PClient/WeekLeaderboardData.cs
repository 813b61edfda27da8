using PClient.Internal;
using Parse;
using System.Threading.Tasks;

namespace PClient
{
    /// <summary>
    /// Writes a week-leaderboard row: a new row gets the current user and the given score, while an
    /// existing row has its stored Score raised by one, whatever score was passed.
    /// </summary>
    public class WeekLeaderboardData : IParseBase
    {
        private int score;

        public WeekLeaderboardData(int score)
        {
            this.score = score;
        }

        public void ToParseObject(ParseObject po)
        {
            po["User"] = ParseUser.CurrentUser;
            po["Score"] = score;
        }

        public Task FromParseObject(ParseObject po)
        {
            return null;
        }

        public void UpdateParseObject(ParseObject po)
        {
            po.Increment("Score");
        }
    }   
}
