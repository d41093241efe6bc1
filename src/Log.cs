/*
 * Keeps an in-memory list of timestamped messages and raises EntryAdded after each Add. ToString
 * renders the entries newest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalbeTor.Warraider
{
	public class Log : ILog
	{
		public event EventHandler EntryAdded;

		private readonly List<Tuple<DateTime, string>> _entries = new List<Tuple<DateTime, string>>();

		protected virtual void OnEntryAdded()
		{
			EntryAdded?.Invoke(this, EventArgs.Empty);
		}

		public Log Add(string message)
		{
			_entries.Add(Tuple.Create(DateTime.Now, message));
			OnEntryAdded();

			// Returning the instance lets Add calls be chained.
			return this;
		}

		public override string ToString()
		{
			// AsEnumerable selects the LINQ Reverse, which yields a reversed sequence instead of
			// reversing the list in place.
			return string.Join(Environment.NewLine, _entries.AsEnumerable()
				.Reverse()
				.Select(e => string.Format("[{0:HH:mm:ss}] {1}", e.Item1, e.Item2)).ToList());
		}
	}
}
