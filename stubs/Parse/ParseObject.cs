// Stand-in for the Parse SDK's ParseObject: its fields are saved to, read from and deleted in the
// in-memory ParseServer.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Parse
{
    public class ParseObject
    {
        /// <summary>
        /// How the server keeps a ParseObject held in a field: a pointer to its row.
        /// </summary>
        record Pointer(string ClassName, string ObjectId);

        internal readonly string className;
        internal string objectId;
        Dictionary<string, object> data = new Dictionary<string, object>();

        public ParseObject(string className)
        {
            this.className = className;
        }

        public object this[string key]
        {
            get { return data[key]; }
            set { data[key] = value; }
        }

        public bool ContainsKey(string key)
        {
            return data.ContainsKey(key);
        }

        public DateTime? UpdatedAt { get; private set; }

        public T Get<T>(string key)
        {
            object value = data[key];
            return value is T ? (T)value : (T)Convert.ChangeType(value, typeof(T));
        }

        public void Increment(string key)
        {
            data[key] = Get<int>(key) + 1;
        }

        public Task SaveAsync()
        {
            return SaveAsync(CancellationToken.None);
        }

        /// <summary>
        /// The first save stores a new row with a new id; later ones update that row.
        /// </summary>
        public Task SaveAsync(CancellationToken cancellationToken)
        {
            return ParseServer.Run(server => Save(server), cancellationToken);
        }

        internal Dictionary<string, object> Save(ParseServer server)
        {
            Dictionary<string, object> row;
            if (objectId == null)
            {
                objectId = server.NewId();
                server.Rows(className).Add(row = new Dictionary<string, object> { { "objectId", objectId } });
            }
            else
            {
                row = server.Row(className, objectId);
            }
            foreach (KeyValuePair<string, object> field in data)
                row[field.Key] = ToServer(field.Value);
            row["updatedAt"] = UpdatedAt = DateTime.UtcNow;
            return row;
        }

        public Task DeleteAsync()
        {
            return ParseServer.Run(server => server.Rows(className).Remove(server.Row(className, objectId)), CancellationToken.None);
        }

        /// <summary>
        /// Reloads the fields from the server.
        /// </summary>
        public Task FetchAsync(CancellationToken cancellationToken)
        {
            return ParseServer.Run(server => Read(server.Row(className, objectId)), cancellationToken);
        }

        /// <summary>
        /// The fields of a row, less its id, time and password; a pointer becomes an object not yet fetched.
        /// </summary>
        internal ParseObject Read(Dictionary<string, object> row)
        {
            Dictionary<string, object> fields = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> field in row)
            {
                if (field.Key != "objectId" && field.Key != "updatedAt" && field.Key != "password")
                    fields[field.Key] = field.Value is Pointer pointer ? Create(pointer.ClassName, pointer.ObjectId) : field.Value;
            }
            data = fields;
            UpdatedAt = (DateTime)row["updatedAt"];
            return this;
        }

        internal static ParseObject FromRow(string className, Dictionary<string, object> row)
        {
            return Create(className, (string)row["objectId"]).Read(row);
        }

        internal static ParseObject Create(string className, string objectId)
        {
            ParseObject po = className == ParseUser.UserClassName ? new ParseUser() : new ParseObject(className);
            po.objectId = objectId;
            return po;
        }

        internal static object ToServer(object value)
        {
            return value is ParseObject po ? new Pointer(po.className, po.objectId) : value;
        }
    }
}
