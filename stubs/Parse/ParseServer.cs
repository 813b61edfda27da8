// Stand-in for a Parse server, which can't be had here: each application's rows, in memory in this process.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Parse
{
    /// <summary>
    /// One application's rows, by class name. Calls run on pool threads one at a time, in the order
    /// they were made, each holding the server's lock (a test may hold it to keep calls waiting).
    /// </summary>
    public class ParseServer
    {
        static readonly Dictionary<string, ParseServer> apps = new Dictionary<string, ParseServer>();

        readonly Dictionary<string, List<Dictionary<string, object>>> classes = new Dictionary<string, List<Dictionary<string, object>>>();
        Task last = Task.CompletedTask;
        int lastId;

        public static ParseServer Current { get; private set; }

        internal static void Open(string applicationId)
        {
            lock (apps)
            {
                if (!apps.TryGetValue(applicationId, out ParseServer server))
                    apps[applicationId] = server = new ParseServer();
                Current = server;
            }
        }

        /// <summary>
        /// A refused call throws, which faults its task; a cancelled token cancels it.
        /// </summary>
        internal static Task<T> Run<T>(Func<ParseServer, T> call, CancellationToken token)
        {
            ParseServer server = Current;
            lock (apps)
            {
                Task<T> task = server.last.ContinueWith(_ =>
                {
                    lock (server)
                        return call(server);
                }, token, TaskContinuationOptions.None, TaskScheduler.Default);
                server.last = task;
                return task;
            }
        }

        internal List<Dictionary<string, object>> Rows(string className)
        {
            if (!classes.TryGetValue(className, out List<Dictionary<string, object>> rows))
                classes[className] = rows = new List<Dictionary<string, object>>();
            return rows;
        }

        internal Dictionary<string, object> Row(string className, string objectId)
        {
            return Rows(className).Find(row => row["objectId"].Equals(objectId))
                ?? throw new InvalidOperationException("No " + className + " object " + objectId);
        }

        internal string NewId()
        {
            return (++lastId).ToString("x10");
        }
    }
}
