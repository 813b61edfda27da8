// Stand-in for the Unity engine, which these machines lack: only the members the game's scripts call.
// A host (the start or a test) builds the scene and sends Awake, Start, Update and taps itself.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class MonoBehaviour
    {
        static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();

        public GameObject gameObject { get; private set; }

        internal static T Create<T>(GameObject gameObject) where T : MonoBehaviour, new()
        {
            T component = new T { gameObject = gameObject };
            lock (live)
                live.Add(component);
            return component;
        }

        public static T FindObjectOfType<T>() where T : MonoBehaviour
        {
            lock (live)
                return live.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Runs the coroutine beside the frames; a yielded WWW is waited on before it goes on.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Task.Run(() =>
            {
                while (routine.MoveNext())
                    (routine.Current as WWW)?.Wait();
            });
        }
    }

    public class GameObject
    {
        readonly List<MonoBehaviour> components = new List<MonoBehaviour>();

        public string name;

        public GameObject(string name)
        {
            this.name = name;
        }

        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T component = MonoBehaviour.Create<T>(this);
            components.Add(component);
            return component;
        }

        /// <summary>
        /// Calls the method of that name, private ones included, on each component that has one.
        /// </summary>
        public void SendMessage(string methodName)
        {
            foreach (MonoBehaviour component in components.ToArray())
                component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?.Invoke(component, null);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    /// <summary>
    /// Kept in memory for the run.
    /// </summary>
    public static class PlayerPrefs
    {
        static readonly ConcurrentDictionary<string, string> values = new ConcurrentDictionary<string, string>();

        public static string GetString(string key, string defaultValue)
        {
            return values.TryGetValue(key, out string value) ? value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            values[key] = value;
        }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get { return Environment.MachineName; }
        }
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaLocalAreaNetwork
    }

    public static class Application
    {
        /// <summary>
        /// Reachable unless a test sets NotReachable.
        /// </summary>
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }
    }

    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();

        public static float realtimeSinceStartup
        {
            get { return (float)clock.Elapsed.TotalSeconds; }
        }
    }

    /// <summary>
    /// A real HTTP GET of the URL, through the proxy that the environment (http_proxy) or
    /// HttpClient.DefaultProxy sets.
    /// </summary>
    public class WWW
    {
        readonly Task request;

        public WWW(string url)
        {
            request = Task.Run(async () =>
            {
                try
                {
                    using (HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) })
                        text = await client.GetStringAsync(url);
                }
                catch (Exception e)
                {
                    error = e.Message;
                }
            });
        }

        public bool isDone
        {
            get { return request.IsCompleted; }
        }

        public string error { get; private set; }

        public string text { get; private set; }

        internal void Wait()
        {
            request.Wait();
        }
    }
}
