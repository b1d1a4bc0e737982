using System;
using System.IO;
using System.Reflection;
using strange.extensions.context.impl;
using UnityEngine;
using Xunit;

// The engine stand-in, the context and the event hubs are static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// Starts the program as the example host does (context, scene loader, first scene) and
	/// drives it with the host's commands, keeping what it printed.
	/// </summary>
	public class Game
	{
		private readonly StringWriter output = new StringWriter();

		public Game(string scene, Action<Game> beforeScene = null)
		{
			Console.SetOut(output);
			Example.Program.Start(scene, () => beforeScene?.Invoke(this));
		}

		public T Get<T>()
		{
			return Context.firstContext.injectionBinder.GetInstance<T>();
		}

		public static T Find<T>(string name) where T : Component
		{
			return GameObject.Find(name).GetComponent<T>();
		}

		/// <summary>
		/// The objects whose handlers the named event of the source holds.
		/// </summary>
		public static object[] Handlers(object source, string eventName)
		{
			Delegate handlers = (Delegate)source.GetType().GetField(eventName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(source);
			return handlers == null ? new object[0] : Array.ConvertAll(handlers.GetInvocationList(), h => h.Target);
		}

		public Game Run(params string[] commands)
		{
			foreach (string command in commands)
			{
				Example.Program.Run(command);
			}
			return this;
		}

		/// <summary>
		/// The active objects as the host's print shows them.
		/// </summary>
		public string Print()
		{
			int start = output.ToString().Length;
			Run("print");
			return output.ToString().Substring(start);
		}

		public string Log
		{
			get { return output.ToString(); }
		}
	}
}
