// Stand-in for Unity's engine (UnityEngine): PlayerPrefs, kept in a JSON file (EngineHost.PrefsPath,
// outside persistentDataPath) so that a restart remembers them. Save writes the file; so does the
// end of the process, as Unity saves on quit.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        static Store _store;
        static string _storePath;

        static PlayerPrefs()
        {
            AppDomain.CurrentDomain.ProcessExit += (s, e) =>
            {
                try { Save(); } catch (IOException) { }
            };
        }

        static Store Data
        {
            get
            {
                string path = EngineHost.PrefsPath;
                if (_store == null || _storePath != path)
                {
                    _storePath = path;
                    _store = File.Exists(path) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(path)) ?? new Store() : new Store();
                }
                return _store;
            }
        }

        /// <summary>Forgets the loaded values without saving (EngineHost.Reset); the file is read again
        /// on next use.</summary>
        internal static void Forget()
        {
            _store = null;
            _storePath = null;
        }

        static void Remove(string key)
        {
            Data.ints.Remove(key);
            Data.strings.Remove(key);
        }

        public static void SetInt(string key, int value)
        {
            Remove(key);
            Data.ints[key] = value;
        }

        public static void SetString(string key, string value)
        {
            Remove(key);
            Data.strings[key] = value;
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            int value;
            return Data.ints.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            string value;
            return Data.strings.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void DeleteAll()
        {
            _store = new Store();
            _storePath = EngineHost.PrefsPath;
        }

        public static void Save()
        {
            if (_store == null) return;
            string dir = Path.GetDirectoryName(Path.GetFullPath(_storePath));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(_storePath, JsonConvert.SerializeObject(_store, Formatting.Indented));
        }
    }
}
