// Stand-in for the Parse SDK's ParseQuery: it finds and counts rows of the in-memory ParseServer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Parse
{
    /// <summary>
    /// In this stub each Where, OrderBy, Skip and Limit call changes this query and returns it,
    /// unlike the Parse SDK, whose queries are immutable.
    /// </summary>
    public class ParseQuery<T> where T : ParseObject
    {
        readonly string className;
        readonly List<Func<Dictionary<string, object>, bool>> constraints = new List<Func<Dictionary<string, object>, bool>>();
        string order;
        bool descending;
        int skip;
        /// <summary>
        /// With no Limit, a find here returns every match, unlike a Parse server, whose default
        /// limit is 100.
        /// </summary>
        int limit = int.MaxValue;

        public ParseQuery(string className)
        {
            this.className = className;
        }

        /// <summary>
        /// A ParseObject value matches rows that point at the same object.
        /// </summary>
        public ParseQuery<T> WhereEqualTo(string key, object value)
        {
            object wanted = ParseObject.ToServer(value);
            constraints.Add(row => row.TryGetValue(key, out object field) && Equals(field, wanted));
            return this;
        }

        public ParseQuery<T> WhereLessThanOrEqualTo(string key, object value)
        {
            constraints.Add(row => row.TryGetValue(key, out object field) && Comparer<object>.Default.Compare(field, value) <= 0);
            return this;
        }

        public ParseQuery<T> WhereExists(string key)
        {
            constraints.Add(row => row.ContainsKey(key));
            return this;
        }

        public ParseQuery<T> OrderBy(string key)
        {
            order = key;
            descending = false;
            return this;
        }

        public ParseQuery<T> OrderByDescending(string key)
        {
            order = key;
            descending = true;
            return this;
        }

        public ParseQuery<T> Skip(int count)
        {
            skip = count;
            return this;
        }

        public ParseQuery<T> Limit(int count)
        {
            limit = count;
            return this;
        }

        public Task<IEnumerable<T>> FindAsync()
        {
            return FindAsync(CancellationToken.None);
        }

        /// <summary>
        /// Found objects are new objects read from the rows.
        /// </summary>
        public Task<IEnumerable<T>> FindAsync(CancellationToken cancellationToken)
        {
            return ParseServer.Run<IEnumerable<T>>(server => Matches(server).Skip(skip).Take(limit)
                .Select(row => (T)ParseObject.FromRow(className, row)).ToList(), cancellationToken);
        }

        public Task<int> CountAsync()
        {
            return ParseServer.Run(server => Matches(server).Count(), CancellationToken.None);
        }

        IEnumerable<Dictionary<string, object>> Matches(ParseServer server)
        {
            IEnumerable<Dictionary<string, object>> rows = server.Rows(className).Where(row => constraints.All(matches => matches(row)));
            if (order == null)
                return rows;
            Func<Dictionary<string, object>, object> field = row => row.TryGetValue(order, out object value) ? value : null;
            return descending ? rows.OrderByDescending(field, Comparer<object>.Default) : rows.OrderBy(field, Comparer<object>.Default);
        }
    }
}
