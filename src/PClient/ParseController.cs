/*
 * Runs the Parse back end from one scene object: Awake configures the client, then Start and later
 * Update calls to Init find, log in or sign up this device's user through PUserHandle and load
 * both stage leaderboards. Update must run every frame because it also pumps CountryCode,
 * ServerTime and PUserHandle, whose callbacks fire from there. An init attempt ends when sum
 * reaches 2; hasInited then records whether both leaderboards loaded, and a failed attempt is
 * retried after duration seconds. The remaining methods send leaderboard reads and writes to the
 * week or race board.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Threading.Tasks;
using Parse;
using System;
using System.Threading;
using PClient.Internal;

namespace PClient
{
    public class ParseController : MonoBehaviour
    {
		static ParseController _instance;
		/// <summary>
		/// Looks the controller up in the scene on first use and caches it; the result is null if
		/// none exists.
		/// </summary>
		public static ParseController Instance
		{
			get {
				if (_instance == null) 
				{
					_instance = FindObjectOfType<ParseController>();
				}
				return _instance;
			}
		}
            
        public string serverUrl = string.Empty;
        public string appId = string.Empty;
        public string windowsKey = string.Empty;

        public string StageLeaderBoardTag;
        public string RaceLeaderboardTag;

        private CountryCode country;
        private ServerTime serverTime;
        private PUserHandle puserHandle;

        private StageLeaderboard weekLeaderboard;

        private StageLeaderboard raceLeaderboard;

        private Task task1;

        private Task[] tasks ;
		
		private float duration = 100.0f;

		private float time = 0.0f;
		
		private bool hasInited = false;
		
		private bool justRegister = false;
		
		private int sum = 0;
		
		private int right = 0;
		
		private bool isInIniting = false;
		


        void Awake()
        {
            // Done in Awake so the client is configured before Start, or any other object's Start,
            // uses Parse; the three keys are serialized fields set in the inspector.
            ParseClient.Initialize(new ParseClient.Configuration
            {
                ApplicationId = appId,
                Server = serverUrl,
                WindowsKey = windowsKey
            });
        }

        void Start()
        {
            country = CountryCode.Instance;
            serverTime = ServerTime.Instance;
            puserHandle = PUserHandle.Instance;
			country.onGetCountryCode += new CountryCode.OnGetCountryCodeEvent(OnGetCountryCode);
            weekLeaderboard = new StageLeaderboard(LeaderboardType.Week, StageLeaderBoardTag);
            raceLeaderboard = new StageLeaderboard(LeaderboardType.Total, RaceLeaderboardTag);
			
			puserHandle.RegisterPUserRegisterSuccessEvent(OnRegisterSuccess);
			puserHandle.RegisterPUserLoggonSuccessEvent(OnLoggonSuccess);
			
			if (!hasInited) {
				Init();
			}
        }
		
		/// <summary>
		/// Init this instance.
		/// </summary>
		void Init ()
		{
			if (hasInited || Application.internetReachability == NetworkReachability.NotReachable) {
				return;
			}
			Debug.Log("Init");
			isInIniting = true;
			if (ParseUser.CurrentUser == null) {
				// With no cached session, the query looks up the account stored under this
				// device's UID. IsSucceed means one was found, None means no account matched, and
				// anything else means the query failed.
				puserHandle.Handle(PUserHandle.UserHandleType.Query, null, null, 
				delegate(TaskResult t)
				{
					// Each device signs up with a random password of its own; an account made before that has none saved and keeps 123456.
					if (t == TaskResult.IsSucceed) {// Has registed
						puserHandle.Handle(PUserHandle.UserHandleType.Loggin, puserHandle.user.user.Username, PlayerPrefs.GetString("ParsePassword", "123456"), OnInitFailed);
					}
					else if (t == TaskResult.None) {// Never Registed
						string password = Guid.NewGuid().ToString("N");
						PlayerPrefs.SetString("ParsePassword", password);
						puserHandle.Handle(PUserHandle.UserHandleType.Register, puserHandle.user.RandomName(), password, OnInitFailed);
					}
					else {
						// A failed or canceled query ends this attempt, so Update schedules a
						// retry.
						OnInitFailed(t);
					}
				
				});
			}
			else {
				// A cached session skips the query and the log-in and goes straight to loading the
				// leaderboards.
				OnLoggonSuccess ();
			}
		}

        void Update()
        {
            country.OnUpdate();
            serverTime.OnUpdate();
            puserHandle.OnUpdate();
			
			// sum counts finished leaderboard loads and right counts successful ones, so two loads
			// with one failure give sum 2 and right 1, and hasInited stays false.
			if (isInIniting && sum == 2) {
				hasInited = right == 2;
				isInIniting = false;
				Debug.Log("OnInitFinished:" + hasInited);
				time = RealTimeTracker.time + duration;
			}
			
			// Retries only when no attempt is running and the time set by a finished or failed
			// attempt has passed.
			if (!hasInited && !isInIniting && time < RealTimeTracker.time) {
				Init();
			}
        }
		
		public bool CanInit()
		{
			return !hasInited && !isInIniting;
		}
		
		public void ForceInit()
		{
			// With duration at -1, every later finished or failed attempt sets time to a point
			// already past, so Update retries on the next frame until EndForceInit restores a
			// delay.
			duration = -1;
			time = RealTimeTracker.time - 1.0f;
		}
		
		public void EndForceInit()
		{
			duration = 60.0f;
		}

		/// <summary>
		/// Ends an init whose query, log-in or sign-up failed; Update tries again after duration.
		/// </summary>
		private void OnInitFailed(TaskResult t)
		{
			// Successful log-ins and sign-ups are ignored here; they finish through the success
			// events wired in Start.
			if (t != TaskResult.IsSucceed) {
				isInIniting = false;
				time = RealTimeTracker.time + duration;
			}
		}

        public void OnGetCountryCode(string countryCode)
        {
            Debug.Log("OnGetCountryCode");
            // The save is not awaited, so its outcome is not checked.
            if (puserHandle.HasLoggin) {
                ParseUser.CurrentUser["Country"] = country.Country_Code;
				ParseUser.CurrentUser.SaveAsync();
            }  
        }

		/// <summary>
		/// Raises the register success event.
		/// </summary>
        private void OnRegisterSuccess()
        {
			justRegister = true;
			// A registration marks init as finished and successful without loading the
			// leaderboards.
			sum = right = 2;
        }

		private void OnLoggonSuccess()
        {
			sum = 0;
			right = 0;
            // The continuations run off the main thread while Update reads sum and right, so both
            // counters are changed with Interlocked.
            weekLeaderboard.InitAfterLoggon().ContinueWith(t => {
				if (t.Result) {
					Interlocked.Increment(ref right);
				}
				Interlocked.Increment(ref sum);
				});
			
			raceLeaderboard.InitAfterLoggon().ContinueWith( t=> {
				if(t.Result) {
					Interlocked.Increment(ref right);
				}
				Interlocked.Increment(ref sum);
				});
        }

		/// <summary>
		/// Saves the leaderboard data.
		/// </summary>
		/// <param name="parse">Parse.</param>
		/// <param name="type">Type.</param>
		/// <param name="id">Identifier.</param>
        public void SaveLeaderboardData(IParseBase parse, LeaderboardType type, int id = 0)
        {
			if (type == LeaderboardType.Week){
				// Week scores are keyed by the current week string; race scores are keyed per
				// stage, so id 3 gives "time3". Any other type saves nothing.
				weekLeaderboard.SaveAsync(parse, serverTime.WeekString);
			}
			else if (type == LeaderboardType.Total){
				raceLeaderboard.SaveAsync(parse, string.Format("time{0}", id));
			}
        }
		
		/// <summary>
		/// Gets the leaderboard data.
		/// </summary>
		/// <returns>The leaderboard data.</returns>
		/// <param name="type">Type.</param>
		/// <param name="min">Minimum.</param>
		/// <param name="max">Max.</param>
		/// <param name="ascend">If set to <c>true</c> ascend.</param>
		/// <param name="source">Source.</param>
		/// <param name="id">Identifier.</param>
        public Task<IEnumerable<ParseObject>> GetLeaderboardData(LeaderboardType type, int min, int max, bool ascend, CancellationTokenSource source, int id = 0)
        {
            if (type == LeaderboardType.Week){
				return weekLeaderboard.PullAsync(min, max, ascend, source, serverTime.WeekString);
			}
			else if (type == LeaderboardType.Total){
				return raceLeaderboard.PullAsync(min, max, ascend, source, string.Format("time{0}", id));
			}
			// Types other than Week and Total return null, not a task.
			return null;
        }

		/// <summary>
		/// Gets the count of my leaderboard.
		/// </summary>
		/// <returns>The leaderboard my count.</returns>
		/// <param name="id">Identifier.</param>
        public Task<int> GetLeaderboardMyCount(int id)
        {
			// Counts the stage's rows whose Score is at most this user's score. A user with no
			// saved row for the stage counts against the board's default score.
			return raceLeaderboard.GetMyCount(string.Format("time{0}", id));
        }
		
		/// <summary>
		/// Gets the total count of leaderboard.
		/// </summary>
		/// <returns>The leaderboard total count.</returns>
		/// <param name="id">Identifier.</param>
        public Task<int> GetLeaderboardTotalCount(int id)
        {
			return raceLeaderboard.GetTotalCount(string.Format("time{0}", id));
        }
		
		/// <summary>
		/// Gets my leaderboard score.
		/// </summary>
		/// <returns>The leaderboard my score.</returns>
		/// <param name="id">Identifier.</param>
        public int GetLeaderboardMyScore(int id)
        {
			return raceLeaderboard.GetMyScore(string.Format("time{0}", id));
        }
				
		/// <summary>
		/// Requests if the country code.
		/// </summary>
		/// <returns>The country code.</returns>
		/// <param name="ipStr">Ip string.</param>
		/// <param name="listener">Listener.</param>
		public IEnumerator RequestCountryCode (string ipStr,Action<string> listener)
		{
			WWW ww = new WWW("http://freegeoip.net/json/" + ipStr);

			// Must be started with StartCoroutine; the listener gets the raw response text and is
			// not called if the request fails.
			yield return ww;
			if (ww.isDone && string.IsNullOrEmpty(ww.error)) {
				if (listener != null) {
					listener(ww.text);
				}
			}
		}
		
		/// <summary>
		/// Requests the ip address.
		/// </summary>
		/// <returns>The ip address.</returns>
		/// <param name="listener">Listener.</param>
		public IEnumerator RequestIpAddress (Action<string> listener)
		{
			WWW ww = new WWW("http://whatismyip.akamai.com/");
			yield return ww;
			String ip = null;
			
			if (ww.isDone && string.IsNullOrEmpty(ww.error)) {
				ip = ww.text;
				if (listener != null) {
					listener(ip);
				}
			}
		}
		
		/// <summary>
		/// Writes the number in base 95, least significant digit first, each digit shifted into the
		/// printable range 32 to 126. For example, 100 gives 100 % 95 = 5, which is char 37, then
		/// 1, which is char 33, so the list is "%!". Zero gives a single space.
		/// </summary>
		public List<char> _10ChangeTo95(long number)
		{
			List<char> list = new List<char>();
			do {
				char chr = (char)((number % 95) + 32);
				list.Add(chr);
				number /= 95;
			}while(number > 0);
			
			return list;
		}
		
		public string GetLast4(List<char> num)
        {
			// Pads the caller's list in place until it has four entries, then returns its first
			// four, which are the lowest digits.
			while (num.Count < 4)
        	{
        		//'!'用来占位
        		num.Add('!');
        	}
			List<char> subList = num.GetRange(0, 4);
			return new string(subList.ToArray());
        }
		
		public bool HasInited
		{
			get {
				return hasInited;
			}
		}
    }

}
