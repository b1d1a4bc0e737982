// Stand-in for the Unity engine's objects (GameObject, components, transforms): a small object model, not Unity.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		internal string _name = "";
		internal bool destroyed;
		public string name
		{
			get { return this is Component c && c.gameObject is GameObject g ? g._name : _name; }
			set { if (this is Component c && c.gameObject is GameObject g) g._name = value; else _name = value; }
		}
		static bool Dead(Object o) => (object)o == null || o.destroyed;
		// A destroyed object compares equal to null, as in Unity.
		public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object o) => o is Object x ? this == x : o == null && destroyed;
		public override int GetHashCode() => base.GetHashCode();
		public override string ToString() => name + " (" + GetType().Name + ")";
		internal Object Copy() => (Object)MemberwiseClone();

		// Destroys at once: OnDisable, then OnDestroy on the behaviours of the object and its children.
		public static void Destroy(Object o)
		{
			// Unity tears the object down only after the current update loop, so it still compares
			// unequal to null later in the same frame. This stub ends it before Destroy returns.
			if (Dead(o))
				return;
			if (o is GameObject g)
				Engine.Kill(g);
			else if (o is Transform)
				Debug.LogError("Can't destroy Transform component of '" + o.name + "'.");
			else if (o is Component c)
				Engine.Remove(c);
			else
				o.destroyed = true;
		}
		public static void DontDestroyOnLoad(Object o)
		{
			GameObject g = o as GameObject ?? (o as Component)?.gameObject;
			if (g != null)
				g.transform.root.gameObject.keep = true;
		}
		public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);
		// A GameObject is cloned with its children; components are shallow memberwise copies.
		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			if (original is GameObject g)
				return (T)(Object)Clone(g, parent, true);
			if (original is Component c)
				return (T)(Object)Clone(c.gameObject, parent, true).comps[c.gameObject.comps.IndexOf(c)];
			Object o = original.Copy();
			o.destroyed = false;
			o._name += "(Clone)";
			return (T)o;
		}
		static GameObject Clone(GameObject src, Transform parent, bool root)
		{
			GameObject g = new GameObject(root ? src._name + "(Clone)" : src._name) { tag = src.tag, layer = src.layer, self = false };
			Transform t = src.transform, nt = (Transform)t.Copy();
			nt.gameObject = g;
			nt.children = new List<Transform>();
			nt._parent = null;
			g.comps[0] = g.transform = nt;
			foreach (Component c in src.comps)
			{
				if (c is Transform)
					continue;
				// Unity remaps references that point into the cloned hierarchy so that they reach
				// the new copies. In this stub a copied field keeps referring to the original's
				// objects.
				Component k = (Component)c.Copy();
				k.gameObject = g;
				if (k is Behaviour b)
					b.awoken = b.started = b.live = false;
				g.comps.Add(k);
			}
			if (root && parent != null)
				nt.SetParent(parent, false);
			else if (root)
			{
				nt.localPosition = t.position;
				nt.localRotation = t.rotation;
			}
			else
			{
				nt._parent = parent;
				parent.children.Add(nt);
			}
			foreach (Transform ch in t.children)
				Clone(ch.gameObject, nt, false);
			g.self = src.self;
			if (root)
				Engine.Changed(g, false);
			return g;
		}
		// Components of active objects only; T may be an interface.
		public static T FindObjectOfType<T>()
		{
			T[] all = FindObjectsOfType<T>();
			return all.Length > 0 ? all[0] : default;
		}
		public static T[] FindObjectsOfType<T>()
		{
			List<T> l = new List<T>();
			foreach (GameObject g in Engine.objects)
				if (g.activeInHierarchy)
					foreach (Component c in g.comps)
						if (c is T t)
							l.Add(t);
			return l.ToArray();
		}
	}

	public sealed class GameObject : Object
	{
		internal List<Component> comps = new List<Component>();
		internal bool self = true, keep;
		public string tag = "Untagged";
		public int layer;
		public Transform transform { get; internal set; }
		public GameObject() : this("New Game Object")
		{
		}
		public GameObject(string name)
		{
			_name = name;
			comps.Add(transform = new Transform { gameObject = this });
			Engine.objects.Add(this);
		}
		public bool activeSelf => self;
		public bool activeInHierarchy => self && !destroyed && (transform._parent == null || transform._parent.gameObject.activeInHierarchy);
		/// <summary>
		/// Unity logs an error when the tag is not defined in its tag list. This stub only compares
		/// the strings and gives false for any unknown tag.
		/// </summary>
		public bool CompareTag(string t) => tag == t;
		public void SetActive(bool value)
		{
			if (value == self || destroyed)
				return;
			bool was = activeInHierarchy;
			self = value;
			Engine.Changed(this, was);
		}
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		// Awake (then OnEnable) runs at once when the object is active; a RectTransform replaces the Transform.
		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			if (c is Transform nt)
			{
				nt.Take(transform);
				comps[0] = transform = nt;
				return nt;
			}
			comps.Add(c);
			if (c is Behaviour b && activeInHierarchy)
				Engine.Wake(b);
			return c;
		}
		public T GetComponent<T>()
		{
			foreach (Component c in comps)
				if (c is T t)
					return t;
			return default;
		}
		public T[] GetComponents<T>()
		{
			List<T> l = new List<T>();
			foreach (Component c in comps)
				if (c is T t)
					l.Add(t);
			return l.ToArray();
		}
		public T GetComponentInParent<T>()
		{
			// This stub walks every ancestor whether or not it is active, unlike Unity, whose
			// parameterless GetComponentInParent skips inactive objects.
			for (Transform p = transform; p != null; p = p._parent)
			{
				T t = p.gameObject.GetComponent<T>();
				if (t != null)
					return t;
			}
			return default;
		}
		/// <summary>
		/// Unity treats a name containing '/' as a path through the hierarchy. This stub compares
		/// the whole string with each active object's own name, in the order of Engine.objects.
		/// </summary>
		public static GameObject Find(string name)
		{
			foreach (GameObject g in Engine.objects)
				if (g.activeInHierarchy && g._name == name)
					return g;
			return null;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject?.transform;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
	}

	public class Behaviour : Component
	{
		bool on = true;
		// awoken: Awake ran; live: OnEnable ran and OnDisable not yet; started: Start ran.
		internal bool awoken, started, live;
		public bool enabled
		{
			get { return on; }
			set
			{
				if (on == value)
					return;
				on = value;
				if (awoken && !destroyed && gameObject != null && gameObject.activeInHierarchy)
					Engine.SetLive(this, value);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		// Runs to the first yield at once; then null or any value = next frame, a WWW = until done,
		// a Coroutine or IEnumerator = until that finishes.
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (gameObject == null || !gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			return Engine.Run(this, routine);
		}
	}

	public sealed class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator it;
		internal object wait;
		internal int frame;
		internal bool done;
	}

	public class Transform : Component
	{
		internal Transform _parent;
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;
		public Transform parent
		{
			get { return _parent; }
			set { SetParent(value, true); }
		}
		public Transform root => _parent == null ? this : _parent.root;
		public int childCount => children.Count;
		public Transform GetChild(int i) => children[i];
		/// <summary>
		/// Unity's Transform.Find follows '/' paths down to deeper descendants. This stub looks
		/// only among direct children for an exact name match.
		/// </summary>
		public Transform Find(string n) => children.Find(c => c.name == n);
		public Vector3 position
		{
			get { return _parent == null ? localPosition : _parent.TransformPoint(localPosition); }
			set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
			set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}
		public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);
		public Vector3 localEulerAngles
		{
			get { return localRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}
		public Vector3 forward => rotation * Vector3.forward;
		public Vector3 right => rotation * Vector3.right;
		public Vector3 up => rotation * Vector3.up;
		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 v = localPosition + localRotation * Vector3.Scale(localScale, p);
			return _parent == null ? v : _parent.TransformPoint(v);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (_parent != null)
				p = _parent.InverseTransformPoint(p);
			return Div(Quaternion.Inverse(localRotation) * (p - localPosition), localScale);
		}
		static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (ReferenceEquals(p, _parent))
				return;
			for (Transform t = p; t != null; t = t._parent)
				if (ReferenceEquals(t, this))
					return;
			Vector3 wp = position, ls = lossyScale;
			Quaternion wr = rotation;
			bool was = gameObject != null && gameObject.activeInHierarchy;
			_parent?.children.Remove(this);
			_parent = p;
			p?.children.Add(this);
			if (worldPositionStays)
			{
				position = wp;
				rotation = wr;
				localScale = p == null ? ls : Div(ls, p.lossyScale);
			}
			Engine.Changed(gameObject, was);
		}
		// Takes the place of another transform (RectTransform replacing Transform).
		internal void Take(Transform o)
		{
			localPosition = o.localPosition;
			localRotation = o.localRotation;
			localScale = o.localScale;
			_parent = o._parent;
			children = o.children;
			if (_parent != null)
				_parent.children[_parent.children.IndexOf(o)] = this;
			foreach (Transform c in children)
				c._parent = this;
			o.destroyed = true;
		}
	}

	public class RectTransform : Transform
	{
		// Anchors are taken to be at the parent's centre: anchoredPosition is the local x, y.
		public Vector2 anchoredPosition
		{
			get { return localPosition; }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}
	}
}
