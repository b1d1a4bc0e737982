using strange.extensions.command.impl;
using strange.extensions.context.impl;
using UnityEngine;

namespace TabTale
{
	/// <summary>
	/// Base of the scripts that need models or signals: on Awake the current context injects its
	/// [Inject] properties, then OnRegister runs.
	/// </summary>
	public class GameView : MonoBehaviour
	{
		protected virtual void Awake()
		{
			if (Context.firstContext == null)
			{
				Debug.LogError(GetType().Name + ": no context to inject from");
				return;
			}
			Context.firstContext.injectionBinder.Inject(this);
			OnRegister();
		}

		protected virtual void Start()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		protected virtual void OnRegister()
		{
		}

		protected virtual void AddListeners()
		{
		}

		protected virtual void RemoveListeners()
		{
		}
	}

	public interface ICoreLogger
	{
		void Log(string tag, string message);
	}

	public class CoreLogger : ICoreLogger
	{
		public void Log(string tag, string message)
		{
			Debug.Log(tag + ": " + message);
		}
	}

	/// <summary>
	/// A command run by a bound signal; Tag names it in the log.
	/// </summary>
	public class GameCommand : Command
	{
		[Inject]
		public ICoreLogger logger { get; set; }

		public string Tag
		{
			get { return GetType().Name; }
		}
	}
}
