// Stand-in for the Parse SDK's ParseUser: sign-up and log-in against the in-memory ParseServer.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Parse
{
    public class ParseUser : ParseObject
    {
        internal const string UserClassName = "_User";

        static ParseUser currentUser;

        public ParseUser() : base(UserClassName)
        {
        }

        public static ParseUser CurrentUser
        {
            get { return currentUser; }
        }

        public static ParseQuery<ParseUser> Query
        {
            get { return new ParseQuery<ParseUser>(UserClassName); }
        }

        public string Username
        {
            get { return (string)this["username"]; }
            set { this["username"] = value; }
        }

        public string Password
        {
            set { this["password"] = value; }
        }

        public string Email
        {
            set { this["email"] = value; }
        }

        public bool IsAuthenticated
        {
            get { return currentUser == this; }
        }

        /// <summary>
        /// Refused when the name is empty or taken; the new user is the current one.
        /// </summary>
        public Task SignUpAsync(CancellationToken cancellationToken)
        {
            return ParseServer.Run(server =>
            {
                string name = Username;
                if (string.IsNullOrEmpty(name) || server.Rows(className).Exists(row => name.Equals(row["username"])))
                    throw new InvalidOperationException("The user name is empty or taken.");
                Save(server);
                return currentUser = this;
            }, cancellationToken);
        }

        /// <summary>
        /// Refused for an unknown name or a wrong password; the user is the current one before the task ends.
        /// </summary>
        public static Task<ParseUser> LogInAsync(string username, string password, CancellationToken cancellationToken)
        {
            return ParseServer.Run(server =>
            {
                var row = server.Rows(UserClassName).Find(r => username.Equals(r["username"]) && password.Equals(r["password"]))
                    ?? throw new InvalidOperationException("Unknown user name or wrong password.");
                return currentUser = (ParseUser)FromRow(UserClassName, row);
            }, cancellationToken);
        }

        public static void LogOut()
        {
            currentUser = null;
        }
    }
}
