using Parse;
using System.Threading.Tasks;
using System;

namespace PClient
{
	/// <summary>
	/// Runs one PUser request at a time. A request that arrives while one is busy goes into a
	/// single held slot and replaces anything already held there.
	/// </summary>
	public class PUserHandle
	{
		/// <summary>
		/// Pairs a running task with the check that OnUpdate calls each frame.
		/// </summary>
		public class UserHandlePair
		{
			public Task<TaskResult> taskResult;
			public Action<Task<TaskResult>> taskResultOnUpdate;

			public UserHandlePair()
			{
				taskResult = null;
				taskResultOnUpdate = null;
			}

			public void Reset()
			{
				taskResult = null;
				taskResultOnUpdate = null;
			}

			public void OnExecute()
			{
				if (taskResultOnUpdate != null) {
					taskResultOnUpdate(taskResult);
				}
			}
		}

		public enum UserHandleType
		{
			Register,
			Loggin,
			Fetch,
			Query,
			Reset,
			None
		}

		public PUser user;
		
		private UserHandleType currentType = UserHandleType.None;

		private UserHandlePair currentPair;

		private UserHandleType nextType = UserHandleType.None;

		private UserHandlePair nextPair;

		private string info;

		private Action<TaskResult> callback;

		private bool willAutoContinue = true;

		// instance
		private static readonly PUserHandle instance = new PUserHandle();
		public static PUserHandle Instance
		{
			get{
				return instance;
			}
		}
		
		public PUserHandle ()
		{
		    user = new PUser();
			currentPair = new UserHandlePair();
			nextPair = new UserHandlePair();
		}

		/// <summary>
		/// Registers the P user register success event.
		/// </summary>
		/// <param name="callback">Callback.</param>
		public void RegisterPUserRegisterSuccessEvent(Action callback)
		{
			user.onRegisterSuceess += new PUser.OnRegisterSuccessEvent(callback);
		}

		/// <summary>
		/// Uns the register P user register success event.
		/// </summary>
		/// <param name="callback">Callback.</param>
		public void UnRegisterPUserRegisterSuccessEvent(Action callback)
		{
			user.onRegisterSuceess -= new PUser.OnRegisterSuccessEvent(callback);
		}

		/// <summary>
		/// Registers the P user loggon success event.
		/// </summary>
		/// <param name="callback">Callback.</param>
		public void RegisterPUserLoggonSuccessEvent(Action callback)
		{
			user.onLoggonSuccess += new PUser.OnLoggonSuccessEvent(callback);
		}

		/// <summary>
		/// Uns the register P user loggon success event.
		/// </summary>
		/// <param name="callback">Callback.</param>
		public void UnRegisterPUserLoggonSuccessEvent(Action callback)
		{
			user.onLoggonSuccess -= new PUser.OnLoggonSuccessEvent(callback);
		}

		/// <summary>
		/// Handle the specified type, name, password and callback.
		/// </summary>
		/// <param name="type">Type.</param>
		/// <param name="name">Name.</param>
		/// <param name="password">Password.</param>
		/// <param name="callback">Callback.</param>
		public void Handle (UserHandleType type, string name = null,string password = null,Action<TaskResult> callback = null)
		{
			//没网络
			if (UnityEngine.Application.internetReachability == UnityEngine.NetworkReachability.NotReachable) {
				// With no network the request is dropped and its callback never runs.
				return;
			}
		    
		    // While busy, only the latest request is kept. Its type goes to nextType, its
		    // arguments to info and its callback to the field.
		    if (!user.CanOperate()) {
		        // push to queue
		        switch (type)
				{
					case UserHandleType.Register:
						nextType = UserHandleType.Register;
						// Packed as "name,password" and split on commas when replayed, so neither
						// part may contain a comma.
						info = string.Format("{0},{1}",name,password);
						break;
					case UserHandleType.Loggin:
						nextType = UserHandleType.Loggin;
						info = string.Format ("{0},{1}", name, password);
						break;
					case UserHandleType.Query:
						nextType = UserHandleType.Query;
						info = null;
						break;
					case UserHandleType.Reset:
						nextType = UserHandleType.Reset;
						info = string.Format ("{0},{1}", name, password);
						break;
				    case UserHandleType.Fetch:
				        nextType = UserHandleType.Fetch;
				        info = null;
                        break;
                }
		        this.callback = callback;
		        return;
		    }
		    UnityEngine.Debug.Log(type);		        
            // Set before starting so OnUpdate begins polling the new task.
            currentType = type;
    
		    switch (type)
		    {
		        case UserHandleType.Register:
                    user.InitUser(name, password);
		            currentPair.taskResult = user.Register();
                    break;
                case UserHandleType.Loggin:
		            currentPair.taskResult = user.LoginOn(name, password);
                    break;
                case UserHandleType.Query:
		            currentPair.taskResult = user.CheckAtAppOpen();
                    break;
                case UserHandleType.Reset:
		            currentPair.taskResult = user.ResetUserField(name, password);
		            break;
                case UserHandleType.Fetch:
                    currentPair.taskResult = user.FetchAsync();
		            break;
		    }
		    // Replaced for every started request; OnUpdate polls it each frame until the task
		    // completes.
		    currentPair.taskResultOnUpdate = delegate(Task<TaskResult> t) {
		        if (t == null || !t.IsCompleted) {
					// Still running
		            return;
		        }

				// Resetting through the property starts any held request before this request's
				// callback runs.
				CurrentType = UserHandleType.None;
				
		        if (callback != null) {
					// The task has completed, so Result does not block.
					callback(t.Result);
				}
				
				return;
			};
		}

		/// <summary>
		/// Raises the update event.
		/// </summary>
		public void OnUpdate ()
		{
			if (currentType == UserHandleType.None) {
				
				return;
			}
		    
		    currentPair.OnExecute();
		}

		/// <summary>
		/// Cancel this instance.
		/// </summary>
		public void Cancel ()
		{
		    user.Cancel();
		}
		
		/// <summary>
		/// Gets a value indicating whether this instance is loggined.
		/// </summary>
		/// <value><c>true</c> if this instance is loggined; otherwise, <c>false</c>.</value>
		public bool HasLoggin
		{
			get {
				return ParseUser.CurrentUser != null && ParseUser.CurrentUser.IsAuthenticated;
			}
		}
		
		/// <summary>
		/// Gets a value indicating whether this instance has register.
		/// </summary>
		/// <value><c>true</c> if this instance has register; otherwise, <c>false</c>.</value>
		public bool HasRegister
		{
			get {
				return user.HasRegister;
			}
		}

		/// <summary>
		/// Setting None starts the held request, if any. Setting the current value does nothing.
		/// </summary>
		private UserHandleType CurrentType {
			get {
				return currentType;
			}
			set {
				if (currentType != value) {
					currentType = value;

					if (currentType == UserHandleType.None && nextType != UserHandleType.None) {
						currentType = nextType;
						nextType = UserHandleType.None;
						
						HandleAccordingType(currentType);
					}
				}
			}
		}		
		
		/// <summary>
		/// Gets a value indicating whether this instance is in to operate.
		/// </summary>
		/// <value><c>true</c> if this instance is in operate; otherwise, <c>false</c>.</value>
		public bool InRunning
		{
			get {
				// Counts as running while a PUser request is in flight, even when currentType is
				// None.
				if (currentType == UserHandleType.None && !user.CanOperate()) {
					return true;
				}
				return currentType != UserHandleType.None;
			}
		}
		
		/// <summary>
		/// Handles the type of the according.
		/// </summary>
		/// <param name="type">Type.</param>
		void HandleAccordingType (UserHandleType type)
		{
			// Null info or info with fewer than two comma parts throws here. The catch logs it and
			// goes idle, dropping the held request and its callback.
			try
			{
				switch (type)
				{
					case UserHandleType.Register:
						string[] info_r = info.Split (',');
						Handle (UserHandleType.Register, info_r[0], info_r[1], callback);
						break;
					case UserHandleType.Loggin:
						string[] info_l = info.Split(',');
						Handle(UserHandleType.Loggin, info_l[0], info_l[1], callback);
						break;
					case UserHandleType.Query:
						Handle(UserHandleType.Query, null, null, callback);
						break;
					case UserHandleType.Reset:
						string[] info_s = info.Split(',');
						Handle (UserHandleType.Reset, info_s [0], info_s [1], callback);
						break;
					case UserHandleType.Fetch:
				        Handle(UserHandleType.Fetch, null, null, callback);
						break;
				}
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogWarning(e.StackTrace);
				currentType = UserHandleType.None;
			}
			
		}
	}
}
