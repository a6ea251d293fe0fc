// Stand-in for MFiles.VAF.Configuration.DataStructures: an ordered list of key/value pairs in which a
// key may repeat.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MFiles.VAF.Configuration.DataStructures
{
	public partial class KeyValueList<TKey, TValue> : List<KeyValuePair<TKey, TValue>>
	{
		public void Add(TKey key, TValue value) => Add(new KeyValuePair<TKey, TValue>(key, value));

		/// <summary>All values of a key, in order.</summary>
		public IEnumerable<TValue> GetValues(TKey key) => this.Where(kv => EqualityComparer<TKey>.Default.Equals(kv.Key, key)).Select(kv => kv.Value);

		public bool ContainsKey(TKey key) => this.Any(kv => EqualityComparer<TKey>.Default.Equals(kv.Key, key));
	}
}
