// Stand-in for the Unity engine's player loop, time, input, scenes and app services: a small object model, not Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	// The host's frame driver (not Unity).
	public static class Engine
	{
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<Coroutine> routines = new List<Coroutine>();
		static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		// Exceptions thrown by scripts: logged and kept, and the frame goes on, as in Unity.
		public static readonly List<Exception> exceptions = new List<Exception>();
		static List<Action> nextFrame = new List<Action>();

		// Not Unity: work a service finishes later (an ad that plays), run at the start of the next frame.
		public static void NextFrame(Action action) => nextFrame.Add(action);

		// One frame: time, input, pending Starts, triggers, Updates, coroutines.
		public static void Step(float deltaTime)
		{
			Time.Begin(deltaTime);
			Input.Begin();
			Action[] due = nextFrame.ToArray();
			nextFrame.Clear();
			foreach (Action a in due)
			{
				try
				{
					a();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
			foreach (Behaviour b in Live())
			{
				if (b.live && !b.started)
				{
					b.started = true;
					if (Send(b, "Start") is IEnumerator e && b is MonoBehaviour m)
						m.StartCoroutine(e);
				}
			}
			Physics.CheckTriggers();
			foreach (Behaviour b in Live())
				if (b.live && b.started)
					Send(b, "Update");
			// A yielded object other than a WWW or a Coroutine resumes on the next frame, so
			// yielding Unity's WaitForSeconds here waits one frame only, unlike Unity, which waits
			// out the seconds.
			foreach (Coroutine c in routines.ToArray())
			{
				if (c.done)
					continue;
				if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy)
					c.done = true;
				else if (c.frame < Time.frameCount && !(c.wait is WWW w && !w.isDone) && !(c.wait is Coroutine d && !d.done))
					Advance(c);
			}
			routines.RemoveAll(c => c.done);
		}

		// Destroys every object (DontDestroyOnLoad ones too) and resets time, input, prefs and quit.
		public static void Reset()
		{
			for (int i = 0; i < 3 && objects.Count > 0; i++)
				foreach (GameObject g in objects.ToArray())
					if (g.transform._parent == null)
						Object.Destroy(g);
			foreach (GameObject g in objects)
				g.destroyed = true;
			objects.Clear();
			routines.Clear();
			nextFrame.Clear();
			exceptions.Clear();
			Physics.touching.Clear();
			Time.Reset();
			Input.Reset();
			PlayerPrefs.DeleteAll();
			Application.quitRequested = false;
			Application.loadedLevelName = "";
		}

		static List<Behaviour> Live()
		{
			List<Behaviour> l = new List<Behaviour>();
			foreach (GameObject g in objects)
				if (g.activeInHierarchy)
					foreach (Component c in g.comps)
						if (c is Behaviour b && b.live)
							l.Add(b);
			return l;
		}

		// Calls a magic method, found on the most derived type that declares it, whatever its access.
		internal static object Send(Behaviour b, string name, object arg = null)
		{
			if (b.destroyed)
				return null;
			Type type = b.GetType();
			if (!methods.TryGetValue((type, name), out MethodInfo m))
			{
				int n = arg == null ? 0 : 1;
				for (Type t = type; m == null && t != null; t = t.BaseType)
					m = Array.Find(t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic), x => x.Name == name && x.GetParameters().Length == n);
				methods[(type, name)] = m;
			}
			try
			{
				return m?.Invoke(b, arg == null ? null : new[] { arg });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		internal static void SetLive(Behaviour b, bool on)
		{
			if (b.live == on)
				return;
			b.live = on;
			Send(b, on ? "OnEnable" : "OnDisable");
		}

		internal static void Wake(Behaviour b)
		{
			if (!b.awoken)
			{
				b.awoken = true;
				Send(b, "Awake");
			}
			if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy)
				SetLive(b, true);
		}

		// After a change of activeSelf or parent: wake or disable the hierarchy.
		internal static void Changed(GameObject g, bool was)
		{
			if (g == null)
				return;
			bool now = g.activeInHierarchy;
			if (now && !was)
				Activate(g);
			else if (was && !now)
				Deactivate(g);
		}

		static void Activate(GameObject g)
		{
			foreach (Component c in g.comps.ToArray())
			{
				if (!g.activeInHierarchy)
					return;
				if (c is Behaviour b && !b.destroyed)
					Wake(b);
			}
			foreach (Transform t in g.transform.children.ToArray())
				if (t.gameObject.activeInHierarchy)
					Activate(t.gameObject);
		}

		static void Deactivate(GameObject g)
		{
			foreach (Component c in g.comps.ToArray())
				if (c is Behaviour b && b.live)
					SetLive(b, false);
			foreach (Transform t in g.transform.children.ToArray())
				if (t.gameObject.self)
					Deactivate(t.gameObject);
		}

		internal static void Kill(GameObject g)
		{
			if (g.activeInHierarchy)
				Deactivate(g);
			Bury(g);
			g.transform._parent?.children.Remove(g.transform);
		}

		static void Bury(GameObject g)
		{
			if (g.destroyed)
				return;
			foreach (Component c in g.comps.ToArray())
			{
				if (c is Behaviour b && b.awoken)
					Send(b, "OnDestroy");
				c.destroyed = true;
			}
			g.destroyed = true;
			objects.Remove(g);
			foreach (Transform t in g.transform.children.ToArray())
				Bury(t.gameObject);
		}

		internal static void Remove(Component c)
		{
			if (c is Behaviour b)
			{
				SetLive(b, false);
				if (b.awoken)
					Send(b, "OnDestroy");
			}
			c.destroyed = true;
			c.gameObject?.comps.Remove(c);
		}

		internal static Coroutine Run(MonoBehaviour owner, IEnumerator it)
		{
			Coroutine c = new Coroutine { owner = owner, it = it };
			routines.Add(c);
			Advance(c);
			return c;
		}

		static void Advance(Coroutine c)
		{
			try
			{
				if (!c.it.MoveNext())
				{
					c.done = true;
					// A coroutine waiting on this one goes on in the same frame.
					foreach (Coroutine p in routines.ToArray())
						if (p.wait == c && !p.done)
							Advance(p);
					return;
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				c.done = true;
				return;
			}
			object y = c.it.Current;
			c.wait = y is IEnumerator e2 ? Run(c.owner, e2) : y;
			c.frame = Time.frameCount;
		}
	}

	public static class Time
	{
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float timeScale { get; set; } = 1;
		public static float unscaledTime { get; private set; }
		public static int frameCount { get; private set; }
		internal static void Begin(float dt)
		{
			frameCount++;
			unscaledDeltaTime = dt;
			deltaTime = dt * timeScale;
			unscaledTime += dt;
		}
		internal static void Reset()
		{
			deltaTime = unscaledDeltaTime = unscaledTime = 0;
			timeScale = 1;
			frameCount = 0;
		}
	}

	public enum KeyCode
	{
		Escape = 27
	}

	// The host sets the mouse and key presses; they take effect at the next Engine.Step.
	public static class Input
	{
		static Vector3 nextPos;
		static bool nextHeld, held, wasHeld;
		static HashSet<KeyCode> next = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
		public static Vector3 mousePosition { get; private set; }
		public static void SetMouse(Vector3 position, bool held)
		{
			nextPos = position;
			nextHeld = held;
		}
		public static void PressKey(KeyCode key) => next.Add(key);
		/// <summary>
		/// Only the left button (0) is modelled; Unity also reports buttons 1 and 2.
		/// </summary>
		public static bool GetMouseButton(int button) => button == 0 && held;
		public static bool GetMouseButtonDown(int button) => button == 0 && held && !wasHeld;
		public static bool GetMouseButtonUp(int button) => button == 0 && !held && wasHeld;
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
		internal static void Begin()
		{
			wasHeld = held;
			held = nextHeld;
			mousePosition = nextPos;
			down = next;
			next = new HashSet<KeyCode>();
		}
		internal static void Reset()
		{
			nextHeld = held = wasHeld = false;
			nextPos = mousePosition = Vector3.zero;
			next.Clear();
			down.Clear();
		}
	}

	public static class Screen
	{
		/// <summary>
		/// These are fixed numbers that nothing here changes; Unity reports the real window or
		/// device size.
		/// </summary>
		public static int width = 1280, height = 720;
	}

	public enum RuntimePlatform
	{
		Android = 11
	}

	public static class Application
	{
		public static bool quitRequested;
		public static RuntimePlatform platform = RuntimePlatform.Android;
		/// <summary>
		/// This is always false here, so editor-only branches never run; Unity returns true inside
		/// the editor.
		/// </summary>
		public static bool isEditor => false;
		public static string loadedLevelName { get; internal set; } = "";
		/// <summary>
		/// OpenURL only prints the URL; Unity opens it in a browser.
		/// </summary>
		public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
		/// <summary>
		/// Quit only sets quitRequested and prints; Unity closes the player and ignores the call in
		/// the editor.
		/// </summary>
		public static void Quit()
		{
			quitRequested = true;
			Console.WriteLine("Application.Quit");
		}
	}

	// In memory for the process.
	public static class PlayerPrefs
	{
		/// <summary>
		/// Unlike Unity, nothing is written to disk, and Engine.Reset empties the store.
		/// </summary>
		static Dictionary<string, object> prefs = new Dictionary<string, object>();
		public static int GetInt(string key, int defaultValue = 0) => prefs.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
		public static void SetInt(string key, int value) => prefs[key] = value;
		public static bool HasKey(string key) => prefs.ContainsKey(key);
		public static void DeleteAll() => prefs.Clear();
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
		public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
		public static void LogError(object message) => Console.WriteLine("Error: " + message);
		public static void LogException(Exception e)
		{
			Engine.exceptions.Add(e);
			Console.WriteLine("Exception: " + e);
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		// Set by the host: builds the named scene.
		public static Action<string> sceneLoader;
		// Destroys every object not kept by DontDestroyOnLoad, then asks the host to build the scene.
		public static void LoadScene(string sceneName)
		{
			// Unity finishes a LoadScene on the next frame, but here the scene name is set and the
			// host builds the new scene before this call returns.
			foreach (GameObject g in Engine.objects.ToArray())
				if (!g.destroyed && g.transform._parent == null && !g.keep)
					Object.Destroy(g);
			Application.loadedLevelName = sceneName;
			sceneLoader?.Invoke(sceneName);
		}
	}
}
