// Stand-in for the Firebase Realtime Database SDK (Firebase.Database): one in-process JSON-like tree.
// When the environment variable SOLVIVIA_DB names a file, the tree is loaded from it on first use and saved to it
// after each write, so two runs of the app share one database. Tasks come back already completed; ChildAdded/
// ChildRemoved fire synchronously on the caller's thread (for every existing child when a ChildAdded handler is
// attached, and later for writes that add or remove a child under that location).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Firebase.Database
{
    /// <summary>
    /// Keeps the whole database as one in-process node tree under Lock, with no server and no
    /// security rules, so no read, write or listener is ever refused here; the SDK checks each of
    /// them against the project's rules and faults the task or cancels the listener when the rules
    /// deny it.
    /// </summary>
    public sealed class FirebaseDatabase
    {
        private static readonly object _staticLock = new object();
        private static FirebaseDatabase _default;

        internal readonly object Lock = new object();
        private readonly string _file;
        // null, or a SortedDictionary<string, object> (branch) / string / long / double / bool (leaf).
        private object _root;
        private readonly List<Listener> _listeners = new List<Listener>();

        /// <summary>
        /// Needs no FirebaseApp or database URL. The SDK's DefaultInstance belongs to the default
        /// FirebaseApp and its project's database. This one opens the file named by SOLVIVIA_DB,
        /// or, when that variable is unset, an in-memory tree that is lost when the process ends.
        /// </summary>
        public static FirebaseDatabase DefaultInstance
        {
            get
            {
                lock (_staticLock)
                {
                    if (_default == null)
                        _default = new FirebaseDatabase(Environment.GetEnvironmentVariable("SOLVIVIA_DB"));
                    return _default;
                }
            }
        }

        /// <summary>For tests and the host: drops the instance and its handlers; the next DefaultInstance reloads
        /// from the file named by SOLVIVIA_DB.</summary>
        public static void ResetStandIn()
        {
            lock (_staticLock)
            {
                _default = null;
            }
        }

        /// <summary>
        /// Kept but never read here, so setting it changes nothing; in the SDK it sets how much the
        /// database logs.
        /// </summary>
        public LogLevel LogLevel { get; set; } = LogLevel.Info;

        public DatabaseReference RootReference { get { return new DatabaseReference(this, new string[0]); } }

        public DatabaseReference GetReference(string path)
        {
            return new DatabaseReference(this, Tree.Split(path));
        }

        private FirebaseDatabase(string file)
        {
            _file = string.IsNullOrEmpty(file) ? null : file;
            if (_file != null && File.Exists(_file))
            {
                string json = File.ReadAllText(_file);
                if (!string.IsNullOrWhiteSpace(json))
                {
                    var settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
                    _root = Tree.FromJson(JsonConvert.DeserializeObject<JToken>(json, settings));
                }
            }
        }

        internal object Read(string[] path)
        {
            lock (Lock)
            {
                return Tree.Copy(Tree.Get(_root, path));
            }
        }

        /// <summary>Applies the writes (value null = remove) as one change, saves, then fires the child events.</summary>
        internal void Write(List<KeyValuePair<string[], object>> writes)
        {
            List<KeyValuePair<Listener, Dictionary<string, object>>> before;
            lock (Lock)
            {
                before = _listeners
                    .Where(l => writes.Any(w => Tree.Related(l.Query.Path, w.Key)))
                    .Select(l => new KeyValuePair<Listener, Dictionary<string, object>>(l, l.Query.Matching(Tree.Get(_root, l.Query.Path))))
                    .ToList();
                foreach (var w in writes)
                    _root = Tree.SetIn(_root, w.Key, 0, w.Value);
                Save();
            }

            foreach (var pair in before)
            {
                Listener l = pair.Key;
                Dictionary<string, object> now;
                lock (Lock)
                {
                    if (!_listeners.Contains(l))
                        continue;
                    now = l.Query.Matching(Tree.Get(_root, l.Query.Path));
                }
                var changed = l.Added
                    ? now.Where(kv => !pair.Value.ContainsKey(kv.Key))
                    : pair.Value.Where(kv => !now.ContainsKey(kv.Key));
                foreach (var kv in changed.ToList())
                    Fire(l, kv.Key, kv.Value);
            }
        }

        internal void AddListener(Query query, bool added, EventHandler<ChildChangedEventArgs> handler)
        {
            if (handler == null)
                return;
            var l = new Listener { Query = query, Added = added, Handler = handler };
            Dictionary<string, object> existing;
            lock (Lock)
            {
                _listeners.Add(l);
                if (!added)
                    return;
                existing = query.Matching(Tree.Get(_root, query.Path));
            }
            foreach (var kv in existing)
                Fire(l, kv.Key, kv.Value);
        }

        internal void RemoveListener(Query query, bool added, EventHandler<ChildChangedEventArgs> handler)
        {
            lock (Lock)
            {
                int i = _listeners.FindIndex(l => l.Added == added && l.Handler == handler && l.Query.SameAs(query));
                if (i >= 0)
                    _listeners.RemoveAt(i);
            }
        }

        private void Fire(Listener l, string key, object node)
        {
            lock (Lock)
            {
                if (!_listeners.Contains(l))
                    return;
            }
            var snapshot = new DataSnapshot(key, node);
            try
            {
                // The error argument is always null here because no listener is ever cancelled;
                // the SDK passes a DatabaseError when the server cancels a listener, for example
                // when the rules deny the read.
                l.Handler(l.Query, new ChildChangedEventArgs(snapshot, null));
            }
            catch (Exception e)
            {
                // The SDK reports exceptions thrown by event handlers in the log; the writer goes on.
                UnityEngine.Debug.LogError(string.Format("Exception in database event handler: {0}", e));
            }
        }

        private void Save()
        {
            if (_file == null)
                return;
            string dir = Path.GetDirectoryName(Path.GetFullPath(_file));
            Directory.CreateDirectory(dir);
            string tmp = _file + ".tmp";
            File.WriteAllText(tmp, JsonConvert.SerializeObject(Tree.Copy(_root) ?? new Dictionary<string, object>(), Formatting.Indented));
            File.Move(tmp, _file, true);
        }

        private sealed class Listener
        {
            public Query Query;
            public bool Added;
            public EventHandler<ChildChangedEventArgs> Handler;
        }
    }

    public class Query
    {
        internal readonly FirebaseDatabase Database;
        internal readonly string[] Path;
        // EqualTo filter. Without an OrderBy… call the database orders and filters children by priority; the
        // stand-in keeps no priorities (every child's is null), so only EqualTo(null, key) can match a child.
        private readonly bool _hasEqualTo;
        private readonly object _equalToValue;
        private readonly string _equalToKey;

        internal Query(FirebaseDatabase database, string[] path)
        {
            Database = database;
            Path = path;
        }

        private Query(Query source, object value, string key)
        {
            Database = source.Database;
            Path = source.Path;
            _hasEqualTo = true;
            _equalToValue = value;
            _equalToKey = key;
        }

        public Query EqualTo(string value, string key)
        {
            return new Query(this, value, key);
        }

        public event EventHandler<ChildChangedEventArgs> ChildAdded
        {
            add { Database.AddListener(this, true, value); }
            remove { Database.RemoveListener(this, true, value); }
        }

        public event EventHandler<ChildChangedEventArgs> ChildRemoved
        {
            add { Database.AddListener(this, false, value); }
            remove { Database.RemoveListener(this, false, value); }
        }

        public Task<DataSnapshot> GetValueAsync()
        {
            object node = Database.Read(Path);
            if (_hasEqualTo)
                node = Tree.Branch(Matching(node));
            string key = Path.Length == 0 ? null : Path[Path.Length - 1];
            return Task.FromResult(new DataSnapshot(key, node));
        }

        /// <summary>The children of node that pass this query's filter, keyed in database order (copies).</summary>
        internal Dictionary<string, object> Matching(object node)
        {
            var result = new Dictionary<string, object>();
            var branch = node as SortedDictionary<string, object>;
            if (branch == null)
                return result;
            foreach (var kv in branch)
            {
                object priority = null;
                if (_hasEqualTo && (!Equals(priority, _equalToValue) || (_equalToKey != null && kv.Key != _equalToKey)))
                    continue;
                result[kv.Key] = Tree.Copy(kv.Value);
            }
            return result;
        }

        internal bool SameAs(Query other)
        {
            return Database == other.Database && Path.SequenceEqual(other.Path) && _hasEqualTo == other._hasEqualTo
                && Equals(_equalToValue, other._equalToValue) && _equalToKey == other._equalToKey;
        }
    }

    public class DatabaseReference : Query
    {
        internal DatabaseReference(FirebaseDatabase database, string[] path)
            : base(database, path)
        {
        }

        public string Key { get { return Path.Length == 0 ? null : Path[Path.Length - 1]; } }

        public DatabaseReference Child(string pathString)
        {
            return new DatabaseReference(Database, Path.Concat(Tree.Split(pathString)).ToArray());
        }

        /// <summary>Strings, numbers, bools, dictionaries and lists (stored as "0","1",… keys); null removes.</summary>
        public Task SetValueAsync(object value)
        {
            var writes = new List<KeyValuePair<string[], object>> { new KeyValuePair<string[], object>(Path, Tree.Normalize(value)) };
            Database.Write(writes);
            return Task.CompletedTask;
        }

        public Task RemoveValueAsync()
        {
            return SetValueAsync(null);
        }

        /// <summary>Each key is a path ("a/b") under this location; all values are written as one change.</summary>
        public Task UpdateChildrenAsync(IDictionary<string, object> update)
        {
            var writes = update
                .Select(kv => new KeyValuePair<string[], object>(Path.Concat(Tree.Split(kv.Key)).ToArray(), Tree.Normalize(kv.Value)))
                .ToList();
            Database.Write(writes);
            return Task.CompletedTask;
        }
    }

    public class DataSnapshot
    {
        private readonly object _node;

        internal DataSnapshot(string key, object node)
        {
            Key = key;
            _node = node;
        }

        public string Key { get; }

        /// <summary>string, long, double, bool, Dictionary&lt;string, object&gt; for a branch, or null.</summary>
        public object Value { get { return Tree.ToPlain(_node); } }

        public bool Exists { get { return _node != null; } }

        public IEnumerable<DataSnapshot> Children
        {
            get
            {
                var branch = _node as SortedDictionary<string, object>;
                if (branch == null)
                    return new DataSnapshot[0];
                return branch.Select(kv => new DataSnapshot(kv.Key, kv.Value)).ToList();
            }
        }

        public DataSnapshot Child(string path)
        {
            string[] segments = Tree.Split(path);
            return new DataSnapshot(segments.Length == 0 ? Key : segments[segments.Length - 1], Tree.Get(_node, segments));
        }
    }

    public sealed class ChildChangedEventArgs : EventArgs
    {
        public ChildChangedEventArgs(DataSnapshot snapshot, DatabaseError error)
        {
            Snapshot = snapshot;
            DatabaseError = error;
        }

        public DataSnapshot Snapshot { get; }

        public DatabaseError DatabaseError { get; }
    }

    public sealed class DatabaseError
    {
        public DatabaseError(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    /// <summary>The tree's node operations. Branches are SortedDictionary in the database's key order.</summary>
    internal static class Tree
    {
        private static readonly Comparer<string> KeyOrder = Comparer<string>.Create(CompareKeys);

        // Keys that are 32-bit integers come first in numeric order, then the others in string order.
        private static int CompareKeys(string a, string b)
        {
            bool ia = IsIntKey(a, out int x);
            bool ib = IsIntKey(b, out int y);
            if (ia && ib)
                return x.CompareTo(y);
            if (ia != ib)
                return ia ? -1 : 1;
            return string.CompareOrdinal(a, b);
        }

        private static bool IsIntKey(string s, out int value)
        {
            return int.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value)
                && value.ToString(CultureInfo.InvariantCulture) == s;
        }

        public static string[] Split(string path)
        {
            string[] segments = (path ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string s in segments)
            {
                if (s.IndexOfAny(new[] { '.', '#', '$', '[', ']' }) >= 0 || s.Any(char.IsControl))
                    throw new ArgumentException(string.Format("Invalid path: \"{0}\". Keys must not contain '.', '#', '$', '[' or ']'.", path));
            }
            return segments;
        }

        public static bool Related(string[] a, string[] b)
        {
            int n = Math.Min(a.Length, b.Length);
            for (int i = 0; i < n; i++)
            {
                if (a[i] != b[i])
                    return false;
            }
            return true;
        }

        public static object Get(object node, string[] path)
        {
            foreach (string s in path)
            {
                var branch = node as SortedDictionary<string, object>;
                if (branch == null || !branch.TryGetValue(s, out node))
                    return null;
            }
            return node;
        }

        /// <summary>Sets value at path[i..] under node (null removes and prunes empty branches); returns the new node.</summary>
        public static object SetIn(object node, string[] path, int i, object value)
        {
            if (i == path.Length)
                return value;
            var branch = node as SortedDictionary<string, object>;
            if (branch == null)
            {
                if (value == null)
                    return node;
                branch = new SortedDictionary<string, object>(KeyOrder);
            }
            branch.TryGetValue(path[i], out object child);
            object newChild = SetIn(child, path, i + 1, value);
            if (newChild == null)
                branch.Remove(path[i]);
            else
                branch[path[i]] = newChild;
            return branch.Count == 0 ? null : branch;
        }

        public static object Branch(IEnumerable<KeyValuePair<string, object>> children)
        {
            var branch = new SortedDictionary<string, object>(KeyOrder);
            foreach (var kv in children)
                branch[kv.Key] = kv.Value;
            return branch.Count == 0 ? null : branch;
        }

        public static object Copy(object node)
        {
            var branch = node as SortedDictionary<string, object>;
            return branch == null ? node : Branch(branch.Select(kv => new KeyValuePair<string, object>(kv.Key, Copy(kv.Value))));
        }

        /// <summary>The node as the SDK hands it out: branches become Dictionary&lt;string, object&gt;.</summary>
        public static object ToPlain(object node)
        {
            var branch = node as SortedDictionary<string, object>;
            if (branch == null)
                return node;
            var result = new Dictionary<string, object>();
            foreach (var kv in branch)
                result[kv.Key] = ToPlain(kv.Value);
            return result;
        }

        /// <summary>A value given to a write, as a tree node.</summary>
        public static object Normalize(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case string s:
                    return s;
                case bool b:
                    return b;
                case sbyte _: case byte _: case short _: case ushort _: case int _: case uint _: case long _:
                    return Convert.ToInt64(value, CultureInfo.InvariantCulture);
                case ulong u:
                    return (long)u;
                case float _: case double _: case decimal _:
                    return Number(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                case IDictionary d:
                    var children = new List<KeyValuePair<string, object>>();
                    foreach (DictionaryEntry e in d)
                    {
                        string[] key = Split(Convert.ToString(e.Key, CultureInfo.InvariantCulture));
                        if (key.Length != 1)
                            throw new ArgumentException(string.Format("Invalid key: \"{0}\".", e.Key));
                        object child = Normalize(e.Value);
                        if (child != null)
                            children.Add(new KeyValuePair<string, object>(key[0], child));
                    }
                    return Branch(children);
                case IEnumerable list:
                    var items = new List<KeyValuePair<string, object>>();
                    int i = 0;
                    foreach (object item in list)
                    {
                        object child = Normalize(item);
                        if (child != null)
                            items.Add(new KeyValuePair<string, object>((i).ToString(CultureInfo.InvariantCulture), child));
                        i++;
                    }
                    return Branch(items);
                default:
                    throw new ArgumentException(string.Format("Invalid type {0} for a database value.", value.GetType()));
            }
        }

        public static object FromJson(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    return Branch(((JObject)token).Properties()
                        .Select(p => new KeyValuePair<string, object>(p.Name, FromJson(p.Value)))
                        .Where(kv => kv.Value != null));
                case JTokenType.Array:
                    return Branch(((JArray)token)
                        .Select((t, i) => new KeyValuePair<string, object>(i.ToString(CultureInfo.InvariantCulture), FromJson(t)))
                        .Where(kv => kv.Value != null));
                case JTokenType.Integer:
                    return token.Value<long>();
                case JTokenType.Float:
                    return Number(token.Value<double>());
                case JTokenType.Boolean:
                    return token.Value<bool>();
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return token.Value<string>();
            }
        }

        // Numbers are JSON numbers in the database: a whole number reads back as long.
        private static object Number(double d)
        {
            if (Math.Floor(d) == d && Math.Abs(d) < 9.2e18)
                return (long)d;
            return d;
        }
    }
}
