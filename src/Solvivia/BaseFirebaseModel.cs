/*
 * Static helpers turn a Firebase child value, which must be a Dictionary<string, object>, into the
 * key list or string map that the snapshot-parsing constructors of derived models store, and guid
 * holds the snapshot key.
 */
using System.Collections.Generic;
using Firebase.Database;


namespace ZALDELIA.Solvivia
{
	public class BaseFirebaseModel
	{
		public string guid;

		protected static List<string> FBDictToList( object value )
		{
			List<string> l = new List<string>();
			Dictionary<string, object> d = (Dictionary<string, object>)value;
			foreach(string key in d.Keys) {
				l.Add(key);
			}
			return l;
		}

		protected static Dictionary<string, string> FBDictToCardsDict( object value )
		{
			Dictionary<string, string> d = new Dictionary<string, string>();
			Dictionary<string, object> v = (Dictionary<string, object>)value;
			foreach(string key in v.Keys) {
				d.Add(key, v[key].ToString());
			}
			return d;
		}
	}
}
