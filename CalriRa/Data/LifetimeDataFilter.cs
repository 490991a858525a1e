using System;
using System.Collections.Generic;

namespace CalriRa.Data
{
	/// <summary>
	/// Groups readings by input and returns one summed LifetimeData once Averages readings of that
	/// input have arrived.
	/// </summary>
	public class LifetimeDataFilter
	{
		private readonly SortedList<int, LifetimeData> _lastLifetimes;
		private readonly SortedList<int, List<LifetimeData>> _acc;
		private int _averages;
		private readonly object _lock = new object();

		public LifetimeDataFilter()
		{
			_lastLifetimes = new SortedList<int, LifetimeData>();
			_acc = new SortedList<int, List<LifetimeData>>();
			_averages = 1;
		}

		/// <summary>
		/// Drops only the pending readings. The last completed results are kept.
		/// </summary>
		public void Clear()
		{
			lock (_lock)
			{
				_acc.Clear();
			}
		}

		public SortedList<int, LifetimeData> GetLastLifetimeData()
		{
			lock (_lock)
			{
				return new SortedList<int, LifetimeData>(_lastLifetimes);
			}
		}

		public SortedList<int, List<double>> GetLastLifetimePoints()
		{
			lock (_lock)
			{
				var d = new SortedList<int, List<double>>(_lastLifetimes.Count);
				foreach (var l in _lastLifetimes)
				{
					d[l.Key] = new List<double>(l.Value.ToArray());
				}
				return d;
			}
		}

		/// <summary>
		/// Returns null when no input finished an average in this batch.
		/// </summary>
		public LifetimeCollection Process(LifetimeCollection data)
		{
			LifetimeCollection c = null;
			foreach (var ld in data.GetData())
			{
				var d = Process(ld);
				if (d != null)
				{
					if (c == null)
						c = new LifetimeCollection();
					c.Add(d);
				}
			}
			return c;
		}

		public LifetimeData Process(LifetimeData data)
		{
			lock (_lock)
			{
				// Averages is read from each new reading, so a change takes effect at that input's
				// next reading.
				_averages = data.ProcessSettings.Averages;

				List<LifetimeData> a;
				if (!_acc.TryGetValue(data.InputNum, out a))
				{
					a = new List<LifetimeData>();
					_acc[data.InputNum] = a;
				}
				a.Add(data);

				if (a.Count >= _averages)
				{
					var added = new LifetimeData(a[0]);
					for (var i = 1; i < a.Count; i++)
					{
						added.Add(a[i]);
					}
					// Every reading summed above is dropped, also when Averages has been lowered, so
					// the next group starts fresh.
					while (a.Count > 0)
					{
						a.RemoveAt(0);
					}
					_lastLifetimes[added.InputNum] = added;
					return added;
				}

				return null;
			}
		}
	}
}
