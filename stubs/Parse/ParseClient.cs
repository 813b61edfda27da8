// Stand-in for the Parse SDK's client set-up: it opens the in-memory server of the application.
namespace Parse
{
    public static class ParseClient
    {
        public class Configuration
        {
            public string ApplicationId;
            public string Server;
            public string WindowsKey;
        }

        /// <summary>
        /// A new application id starts with no rows; nobody is signed in.
        /// </summary>
        public static void Initialize(Configuration configuration)
        {
            ParseServer.Open(configuration.ApplicationId);
            ParseUser.LogOut();
        }
    }
}
