using System.Collections;
using System.Collections.Generic;
using Parse;
using System.Threading.Tasks;
using System.Threading;
using System;

namespace PClient
{
	/// <summary>
	/// P user.
	/// </summary>
	public class PUser
	{
	    public delegate void OnRegisterSuccessEvent();
	    public delegate void OnLoggonSuccessEvent();
	
	    public ParseUser user;
		
		/// <summary>
		/// Non-null only while a request is in flight; CanOperate and Cancel depend on this.
		/// </summary>
		private CancellationTokenSource source;
		
		public OnRegisterSuccessEvent onRegisterSuceess;
		
		public OnLoggonSuccessEvent onLoggonSuccess;
		
		public PUser ()
		{
			user = null;
			source = null;
		}
		
		/// <summary>
		/// Determines whether this instance can operate.
		/// </summary>
		/// <returns><c>true</c> if this instance can operate; otherwise, <c>false</c>.</returns>
		public bool CanOperate ()
		{
			return source == null;
		}
	
		/// <summary>
		/// Inits the user.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="password">Password.</param>
		/// <param name="email">Email.</param>
		public void InitUser (string name, string password,string email = null)
		{
			user = new ParseUser ();
			user.Username = name;
			user.Password = password;
			
			if (!string.IsNullOrEmpty(email)) {
				user.Email = email;
			}
			
			// UID ties the account to this device; CheckIfHasRegisted looks the user up by it.
			user ["UID"] = ParseConfig.Instance.GetUID ();
			user ["Country"] = CountryCode.Instance.Country_Code;
			// virtual money initial value
			user ["Gold"] = 0;
			user ["Sliver"] = 0;
			user ["Copper"] = 0;
		}

		/// <summary>
		/// Register this instance.
		/// </summary>
		public Task<TaskResult> Register ()
		{
			if (user == null) {
				return Task.FromResult(TaskResult.IsFaulted);
			}

			// Set before the call so CanOperate reports busy. The continuation clears it whether
			// the request failed, was cancelled or succeeded.
			source = new CancellationTokenSource();
			// The success handler runs inside the continuation, which may run off the calling
			// thread.
			return user.SignUpAsync(source.Token).ContinueWith(t =>
	        {
				source = null;
				if (t.IsFaulted)
				{
					return TaskResult.IsFaulted;
				}
				if (t.IsCanceled)
				{
					return TaskResult.IsCanceled;
				}
				if (onRegisterSuceess != null) {
					onRegisterSuceess();
				}
				return TaskResult.IsSucceed;

			});
		}
		
		/// <summary>
		/// Logins the on.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="password">Password.</param>
		public Task<TaskResult> LoginOn (string name,string password)
		{
			// An empty name or password fails at once without setting source, so nothing is marked
			// busy.
			if (string.IsNullOrEmpty (name) || string.IsNullOrEmpty (password)) {
				return Task.FromResult(TaskResult.IsFaulted);
			}

			source = new CancellationTokenSource();
			return ParseUser.LogInAsync (name, password,source.Token).ContinueWith(t =>
	        {
				source = null;
				if (t.IsFaulted)
				{
					return TaskResult.IsFaulted;
				}
				if (t.IsCanceled)
				{
					return TaskResult.IsCanceled;
				}
				if (onLoggonSuccess != null) {
					onLoggonSuccess();
				}
				return TaskResult.IsSucceed;

			});
		}
		
		/// <summary>
		/// Checks if open application.
		/// </summary>
		/// <returns><c>true</c>, if if hava registed was checked, <c>false</c> otherwise.</returns>
		public Task<TaskResult> CheckAtAppOpen ()
		{
			// A user who is already signed in gets IsFaulted, so no query or registration follows.
			if (ParseUser.CurrentUser != null) {
				return Task.FromResult(TaskResult.IsFaulted);
			}
			return CheckIfHasRegisted();
		}
		
		/// <summary>
		/// Checks if has registed.
		/// </summary>
		/// <returns><c>true</c>, if if hava registed was checked, <c>false</c> otherwise.</returns>
		public Task<TaskResult> CheckIfHasRegisted ()
		{
			string uid = ParseConfig.Instance.GetUID ();
			// Cleared first so a failed or cancelled query leaves no user from an earlier call.
			user = null;
			
		    source = new CancellationTokenSource();
			return ParseUser.Query.WhereEqualTo ("UID", uid).FindAsync(source.Token).ContinueWith (t => {
				source = null;

				if (t.IsCompleted && !t.IsFaulted && !t.IsCanceled)
				{
					IEnumerable<ParseUser> results = t.Result;
					DateTime tmpTime = DateTime.MinValue;
					ParseUser tmpUser = null;
					
					// Several users may share one UID; the most recently updated one wins. Users
					// with no UpdatedAt are skipped.
					foreach (ParseUser u in results) {
						if (u.UpdatedAt != null && tmpTime < u.UpdatedAt)
						{
							tmpTime = u.UpdatedAt.Value;
							tmpUser = u;
						}
					}
					
					// It shouldn't exist datas more than one user.
					user = tmpUser;
				}
				else {
					return t.IsCanceled ? TaskResult.IsCanceled : TaskResult.IsFaulted;
				}

				HasRegister = user == null ? false : true;
				// None means the query succeeded but found no user; Init treats that as never
				// registered.
				return user == null?TaskResult.None:TaskResult.IsSucceed;
			});
		}
		
		/// <summary>
		/// Resets the user field.
		/// </summary>
		/// <param name="key">Key.</param>
		/// <param name="value">Value.</param>
		public Task<TaskResult> ResetUserField(string key,string value)
		{
			// Fails without saving when value is empty, no user is authenticated, or the field
			// already holds that value.
			if (string.IsNullOrEmpty(value) || ParseUser.CurrentUser == null || !ParseUser.CurrentUser.IsAuthenticated || (ParseUser.CurrentUser.ContainsKey(key) && value.Equals(ParseUser.CurrentUser[key]))) {
				return Task.FromResult(TaskResult.IsFaulted);
			}
			
			// Set locally before the save, so after a failed save the change stays on CurrentUser
			// unsaved.
			ParseUser.CurrentUser[key] = value;
			
			source = new CancellationTokenSource();
			return ParseUser.CurrentUser.SaveAsync(source.Token).ContinueWith (t => {
				source = null;
		
				if (t.IsFaulted)
				{
					return TaskResult.IsFaulted;
				}
				if (t.IsCanceled)
				{
					return TaskResult.IsCanceled;
				}
				return TaskResult.IsSucceed;
			});
		}
		
		/// <summary>
		/// Fetchs the async.
		/// </summary>
		/// <returns>The async.</returns>
		public Task<TaskResult> FetchAsync()
		{
			if (ParseUser.CurrentUser == null) {
				return Task.FromResult(TaskResult.IsFaulted);
			}
			source = new CancellationTokenSource();
			return ParseUser.CurrentUser.FetchAsync(source.Token).ContinueWith (t => {
				source = null;
		
				if (t.IsFaulted)
				{
					return TaskResult.IsFaulted;
				}
				if (t.IsCanceled)
				{
					return TaskResult.IsCanceled;
				}
				return TaskResult.IsSucceed;
			});
		}
		
		/// <summary>
		/// Logs if out of the account.
		/// </summary>
		public void LogOut()
		{
			if (!PUserHandle.Instance.HasLoggin) {
				return;
			}
			ParseUser.LogOut ();
		}

		/// <summary>
		/// Cancel this instance.
		/// </summary>
		public void Cancel ()
		{
			// Nothing to cancel when no request is running.
			if (source == null) {
				return;
			}
			source.Cancel ();
		}
		
		/// <summary>
		/// Randoms the name.
		/// </summary>
		/// <returns>The name.</returns>
		public string RandomName ()
		{
			// Seeded from the clock, so two calls within the same tick give the same name.
			System.Random rd = new System.Random((int)DateTime.UtcNow.Ticks);
			// Next excludes its upper bound: four digits 1000–9998, then two digits 10–98, e.g.
			// "Player1234" + "56".
			return "Player" + rd.Next (1000, 9999) + rd.Next(10,99);
		}
		
		/// <summary>
		/// Set only by CheckIfHasRegisted.
		/// </summary>
		public bool HasRegister
		{
			get;
			set;
		}
	}
}
