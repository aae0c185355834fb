/*
 * Keeps a list of values per key, made on the first Add. A missing key reads as a new empty list
 * that is never stored, so Remove on it does nothing; emptied lists stay among the Keys.
 */
using System.Collections.Generic;

public class MultiMap<K, V>
{
	private Dictionary<K, List<V>> map = new Dictionary<K, List<V>>();

	public List<V> this[K key]
	{
		get
		{
			List<V> list;
			return map.TryGetValue(key, out list) ? list : new List<V>();
		}
	}

	public IEnumerable<K> Keys { get { return map.Keys; } }

	public void Add(K key, V value)
	{
		List<V> list;
		if(!map.TryGetValue(key, out list))
			map[key] = list = new List<V>();
		list.Add(value);
	}

	public void Remove(K key, V value)
	{
		this[key].Remove(value);
	}
}
