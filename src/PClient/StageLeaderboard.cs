using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Parse;
using System.Threading.Tasks;
using System.Threading;
using System;
using PClient.Internal;

namespace PClient
{
	/// <summary>
	/// Stage leaderboard.
	/// </summary>
	public class StageLeaderboard : Leaderboard
	{
		/// <summary>
		/// Returned when the user has no row for the stage, so GetMyCount then counts every score
		/// up to 100000.
		/// </summary>
		private const int defaultMyScore = 100000;
		
		LeaderboardType type;
		string className;
		// The user's parseobject in this leaderboard
		Dictionary<string, ParseObject> parseObjects;
		
		public StageLeaderboard(LeaderboardType type,string classname)
		{
			this.type = type;
			this.className = classname;
		}

		/// <summary>
		/// Inits after loggon.
		/// </summary>
		/// <returns>The after loggon.</returns>
		public Task<bool> InitAfterLoggon ()
		{
			if (!PUserHandle.Instance.HasLoggin) {
				return Task.FromResult(false);
			}
			
			// Cleared first so HasInited stays false until the query succeeds; on failure it
			// remains null.
			parseObjects = null;
			
			ParseQuery<ParseObject> q = new ParseQuery<ParseObject>(className);
			
			// Ordering by the key column puts rows that share a key next to each other. The loop
			// compares each row only with the previous one.
			return q.WhereEqualTo("User", ParseUser.CurrentUser)
					.OrderBy(type.ToString())
					.FindAsync().ContinueWith(t =>
					{
						if (t.IsFaulted)
						{
							return false;
						}
						if (t.IsCanceled)
						{
							return false;
						}
						
						IEnumerable<ParseObject> result = t.Result;
						
						parseObjects = new Dictionary<string, ParseObject>();
						string preString = string.Empty;
						string info = string.Empty;
						ParseObject tempObject = null;
						// Get user's parseobjects and delete some old data
						foreach (ParseObject po in result)
						{
							if (po != null)
							{
								info = po.Get<string>(type.ToString());
								if (preString.Equals(info)) 
								{
									tempObject = parseObjects[preString];
									// Keep the better row: the higher week score, the lower race score (GetMyCount ranks lower first).
									if (type == LeaderboardType.Week ? tempObject.Get<int>("Score") < po.Get<int>("Score") : tempObject.Get<int>("Score") > po.Get<int>("Score"))
									{
										// Deletes are not awaited; the losing row is removed in
										// the background.
										parseObjects[preString] = po;
	                                    // delete old data async
										tempObject.DeleteAsync();
									}
									else
									{
	                                    // delete old data async
										po.DeleteAsync();
										
									}
								}
								else {
									parseObjects.Add(info, po);
								}
								
								preString = info;
							}
						}
						
						return true;
					});
		}
		
		/// <summary>
		/// Saves the async.
		/// </summary>
		/// <returns>The async.</returns>
		/// <param name="parseClass">Parse class.</param>
		/// <param name="info">Info.</param>
		public Task<bool> SaveAsync (IParseBase parseClass, string info)
		{
			if (parseObjects == null) {
				parseObjects = new Dictionary<string, ParseObject>();
			}
			ParseObject po = null;
			// The first save for a key creates a row from parseClass. Later saves update the
			// cached row instead of adding another.
			if (!parseObjects.ContainsKey(info)) {
				po = new ParseObject(className);
		
				parseClass.ToParseObject(po);
				po[type.ToString()] = info;
				
				parseObjects.Add(info,po);
			}
			else {
				po = parseObjects[info];
				parseClass.UpdateParseObject(po);
			}
			return po.SaveAsync().ContinueWith(t =>
		     {
					if (t.IsFaulted)
					{
						return false;
					}
					if (t.IsCanceled)
					{
						return false;
					}
					
			       	return true;
		     	});
		}

		/// <summary>
		/// Pulls the async.
		/// </summary>
		/// <returns>The async.</returns>
		public Task<IEnumerable<ParseObject>> PullAsync (int min,int max,bool ascend,CancellationTokenSource source,string info)
		{
			// min > max gives a completed task with null results.
			if (min > max) {
				return Task.FromResult<IEnumerable<ParseObject>>(null);
			}
			
			ParseQuery<ParseObject> q = new ParseQuery<ParseObject>(className);
			q = q.WhereEqualTo(type.ToString(),info);
			
			if (ascend) { 
				q = q.OrderBy("Score");
			}
			else {
				q = q.OrderByDescending("Score");
			}
			// Make min and max 1-based inclusive.
			if (min > 1) {
				// Example: min 11, max 20 skips 10 rows and takes 10.
				q = q.Skip(min - 1);
			}
			
			return q.Limit(max - min + 1)
					.FindAsync(source.Token).ContinueWith(t =>
			     	{
							if (t.IsFaulted)
							{
								
							}
							else if (t.IsCanceled)
							{
								
							}
							else
							{
								return t.Result;
							}
				
							// Failure and cancellation both yield null.
							return null;
			      });
		}
		
		/// <summary>
		/// Gets my ranking.
		/// </summary>
		/// <returns>The my count.</returns>
		public Task<int> GetMyCount (string stage)
		{
			// Rank is the count of rows scoring at or below this user. Lower scores rank first,
			// and ties share the group's largest rank: scores 5, 7, 7 give 7 rank 3.
			int myScore = GetMyScore(stage);
			ParseQuery<ParseObject> q = new ParseQuery<ParseObject>(className);
			return q.WhereEqualTo (type.ToString(), stage)
				    .WhereLessThanOrEqualTo ("Score", myScore)
					.CountAsync ();
		}
		
		/// <summary>
		/// Gets the total count.
		/// </summary>
		/// <returns>The total count.</returns>
		public Task<int> GetTotalCount (string stage)
		{
			ParseQuery<ParseObject> q = new ParseQuery<ParseObject>(className);
			return q.WhereEqualTo (type.ToString(), stage)
					.WhereExists ("Score")
					.CountAsync ();
		}
		
		/// <summary>
		/// Gets my score.
		/// </summary>
		/// <returns>The my score.</returns>
		public int GetMyScore (string stage)
		{
			if (parseObjects == null || !parseObjects.ContainsKey(stage)) {
				return defaultMyScore;
			}
			return parseObjects[stage].Get<int>("Score");
		}
		
		public bool HasInited
		{
			get {
				return parseObjects != null;
			}
		}
	}
}
