/*
 * Groups incoming readings by input number and, once an input has collected as many readings as
 * its settings ask for, merges them into one averaged LifetimeData, keeps it as that input's
 * latest result and returns it. All access to the pending groups and the latest results is taken
 * under one lock.
 */
using System;
using System.Collections.Generic;

namespace CalriRa.Data
{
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
				// A new list over the same LifetimeData objects, so results stored later do not
				// change it.
				return new SortedList<int, LifetimeData>(_lastLifetimes);
			}
		}

		public SortedList<int, List<double>> GetLastLifetimePoints()
		{
			lock (_lock)
			{
				var points = new SortedList<int, List<double>>(_lastLifetimes.Count);
				foreach (var pair in _lastLifetimes)
				{
					points[pair.Key] = new List<double>(pair.Value.ToArray());
				}
				return points;
			}
		}

		public LifetimeCollection Process(LifetimeCollection data)
		{
			LifetimeCollection averaged = null;
			foreach (var lifetimeData in data.GetData())
			{
				var averagedData = Process(lifetimeData);
				if (averagedData != null)
				{
					if (averaged == null)
						averaged = new LifetimeCollection();
					averaged.Add(averagedData);
				}
			}
			// Null, not an empty collection, when no input completed a group.
			return averaged;
		}

		public LifetimeData Process(LifetimeData data)
		{
			lock (_lock)
			{
				// Taken from each reading, so a change to Averages applies to the group in
				// progress; a value of 0 or 1 returns every reading at once.
				_averages = data.ProcessSettings.Averages;

				List<LifetimeData> readings;
				if (!_acc.TryGetValue(data.InputNum, out readings))
				{
					readings = new List<LifetimeData>();
					_acc[data.InputNum] = readings;
				}
				readings.Add(data);

				if (readings.Count >= _averages)
				{
					var added = new LifetimeData(readings[0]);
					for (var i = 1; i < readings.Count; i++)
					{
						added.Add(readings[i]);
					}
					// Every reading summed above is dropped, also when Averages has been lowered, so
					// the next group starts fresh.
					while (readings.Count > 0)
					{
						readings.RemoveAt(0);
					}
					_lastLifetimes[added.InputNum] = added;
					return added;
				}

				return null;
			}
		}
	}
}
