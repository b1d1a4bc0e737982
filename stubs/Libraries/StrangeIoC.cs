// Stand-in for the StrangeIoC framework: signals, an injection binder, signal-bound commands and a context.
using System;
using System.Collections.Generic;
using System.Reflection;
using strange.extensions.command.impl;
using strange.extensions.injector.impl;
using strange.extensions.signal.impl;

[AttributeUsage(AttributeTargets.Property)]
public class Inject : Attribute
{
}

namespace strange.extensions.signal.impl
{
	public class BaseSignal
	{
		private class Entry
		{
			public Delegate listener;
			public bool once;
		}

		private readonly List<Entry> entries = new List<Entry>();

		// Raised after the typed listeners on every Dispatch (the command binder's hook).
		public event Action<object[]> onDispatch;

		public Type[] argumentTypes = Type.EmptyTypes;

		protected void Add(Delegate listener, bool once)
		{
			if (listener != null && entries.FindIndex(e => e.listener.Equals(listener)) < 0)
			{
				entries.Add(new Entry { listener = listener, once = once });
			}
		}

		protected void Remove(Delegate listener)
		{
			entries.RemoveAll(e => e.listener.Equals(listener));
		}

		// Calls the listeners of a snapshot in order; one removed meanwhile is skipped.
		protected void Send(object[] args, Action<Delegate> call)
		{
			foreach (Entry e in entries.ToArray())
			{
				if (!entries.Contains(e))
				{
					continue;
				}
				if (e.once)
				{
					entries.Remove(e);
				}
				call(e.listener);
			}
			onDispatch?.Invoke(args);
		}
	}

	public class Signal : BaseSignal
	{
		public void AddListener(Action a) { Add(a, false); }
		public void RemoveListener(Action a) { Remove(a); }
		public void Dispatch() { Send(new object[0], d => ((Action)d)()); }
	}

	public class Signal<T> : BaseSignal
	{
		public Signal()
		{
			argumentTypes = new[] { typeof(T) };
		}

		public void AddListener(Action<T> a) { Add(a, false); }
		public void AddOnce(Action<T> a) { Add(a, true); }
		public void RemoveListener(Action<T> a) { Remove(a); }
		public void Dispatch(T t) { Send(new object[] { t }, d => ((Action<T>)d)(t)); }
	}

	public class Signal<T, U> : BaseSignal
	{
		public Signal()
		{
			argumentTypes = new[] { typeof(T), typeof(U) };
		}

		public void AddListener(Action<T, U> a) { Add(a, false); }
		public void RemoveListener(Action<T, U> a) { Remove(a); }
		public void Dispatch(T t, U u) { Send(new object[] { t, u }, d => ((Action<T, U>)d)(t, u)); }
	}
}

namespace strange.extensions.injector.impl
{
	public class InjectionBinder
	{
		private readonly Dictionary<Type, object> values = new Dictionary<Type, object>();

		public InjectionBinder()
		{
			Bind(this);
		}

		/// <summary>
		/// Binds a ready instance by its type; StrangeIoC's Bind&lt;T&gt;() instead returns a
		/// binding that is then set up with To or ToSingleton.
		/// </summary>
		public void Bind<T>(T value)
		{
			values[typeof(T)] = value;
		}

		public T GetInstance<T>()
		{
			return (T)GetInstance(typeof(T));
		}

		public object GetInstance(Type type)
		{
			object value;
			if (values.TryGetValue(type, out value))
			{
				return value;
			}
			throw new InvalidOperationException("InjectionBinder: nothing bound to " + type.FullName);
		}

		public void Inject(object target)
		{
			Inject(target, Type.EmptyTypes, new object[0]);
		}

		// Sets the [Inject] properties; a property whose type takes one of argumentTypes gets that argument.
		public void Inject(object target, Type[] argumentTypes, object[] args)
		{
			foreach (PropertyInfo p in target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (!Attribute.IsDefined(p, typeof(Inject)) || p.GetSetMethod(true) == null)
				{
					continue;
				}
				int i = Array.FindIndex(argumentTypes, t => p.PropertyType.IsAssignableFrom(t));
				p.SetValue(target, i >= 0 ? args[i] : GetInstance(p.PropertyType));
			}
		}
	}
}

namespace strange.extensions.command.impl
{
	/// <summary>
	/// Only Execute exists here; StrangeIoC's Command also offers Retain, Release and Fail for
	/// asynchronous work.
	/// </summary>
	public class Command
	{
		public virtual void Execute()
		{
		}
	}

	public class SignalCommandBinder
	{
		private readonly InjectionBinder binder;

		public SignalCommandBinder(InjectionBinder binder)
		{
			this.binder = binder;
		}

		// Each dispatch of the bound signal creates, injects and executes a new TCommand.
		public void Bind<TSignal, TCommand>() where TSignal : BaseSignal where TCommand : Command
		{
			BaseSignal signal = binder.GetInstance<TSignal>();
			signal.onDispatch += args =>
			{
				Command command = (Command)Activator.CreateInstance(typeof(TCommand));
				binder.Inject(command, signal.argumentTypes, args);
				command.Execute();
			};
		}
	}
}

namespace strange.extensions.context.impl
{
	public class Context
	{
		// The most recently created context; views inject themselves from it.
		public static Context firstContext;

		public InjectionBinder injectionBinder;

		public SignalCommandBinder commandBinder;

		public Context()
		{
			firstContext = this;
			injectionBinder = new InjectionBinder();
			commandBinder = new SignalCommandBinder(injectionBinder);
		}
	}
}

namespace strange.extensions.mediation.impl
{
	// A MonoBehaviour base for views.
	public class View : UnityEngine.MonoBehaviour
	{
	}
}
