// Stand-in for a promise library: a value handed once to every Done callback.
using System;
using System.Collections.Generic;

namespace Promises
{
	public interface IPromise<T>
	{
		void Done(Action<T> onResolved);
	}

	public class Promise<T> : IPromise<T>
	{
		private readonly List<Action<T>> waiting = new List<Action<T>>();
		private bool resolved;
		private T value;

		// Runs at once when already resolved, otherwise on Resolve.
		public void Done(Action<T> onResolved)
		{
			if (resolved)
			{
				onResolved(value);
			}
			else
			{
				waiting.Add(onResolved);
			}
		}

		// A second Resolve is ignored.
		public void Resolve(T result)
		{
			if (resolved)
			{
				return;
			}
			resolved = true;
			value = result;
			Action<T>[] callbacks = waiting.ToArray();
			waiting.Clear();
			foreach (Action<T> callback in callbacks)
			{
				callback(value);
			}
		}
	}
}
