// Stand-in for the Unity engine's physics, layers and camera: a small object model, not Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		// World box from position, rotation and lossy scale, as an axis-aligned box.
		public override Bounds bounds
		{
			get
			{
				Vector3 e = Vector3.Scale(size, transform.lossyScale) * 0.5f;
				Quaternion q = transform.rotation;
				Vector3 a = q * new Vector3(e.x, 0, 0), b = q * new Vector3(0, e.y, 0), c = q * new Vector3(0, 0, e.z);
				Bounds r = new Bounds(transform.TransformPoint(center), Vector3.zero);
				r.extents = new Vector3(Math.Abs(a.x) + Math.Abs(b.x) + Math.Abs(c.x), Math.Abs(a.y) + Math.Abs(b.y) + Math.Abs(c.y), Math.Abs(a.z) + Math.Abs(b.z) + Math.Abs(c.z));
				return r;
			}
		}
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~4;
		internal static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

		// Every enabled collider of an active object whose layer is in the mask, hit along the ray.
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Collider c in Colliders())
				if ((layerMask & (1 << c.gameObject.layer)) != 0 && c.bounds.IntersectRay(ray, out float d) && d <= maxDistance)
					hits.Add(new RaycastHit { collider = c });
			return hits.ToArray();
		}

		static List<Collider> Colliders()
		{
			List<Collider> l = new List<Collider>();
			foreach (GameObject g in Engine.objects)
				if (g.activeInHierarchy)
					foreach (Component c in g.comps)
						if (c is Collider k && k.enabled)
							l.Add(k);
			return l;
		}

		// Sends OnTriggerEnter to both objects when a pair with a trigger starts overlapping.
		internal static void CheckTriggers()
		{
			List<Collider> cs = Colliders();
			HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < cs.Count; i++)
				for (int j = i + 1; j < cs.Count; j++)
					if ((cs[i].isTrigger || cs[j].isTrigger) && cs[i].gameObject != cs[j].gameObject && cs[i].bounds.Intersects(cs[j].bounds))
						now.Add((cs[i], cs[j]));
			HashSet<(Collider, Collider)> before = touching;
			touching = now;
			foreach ((Collider a, Collider b) in now)
				if (!before.Contains((a, b)))
				{
					Tell(a, "OnTriggerEnter", b);
					Tell(b, "OnTriggerEnter", a);
				}
		}

		static void Tell(Collider c, string message, Collider other)
		{
			if (c.destroyed || other.destroyed)
				return;
			foreach (Component k in c.gameObject.comps.ToArray())
				if (k is Behaviour b && b.awoken)
					Engine.Send(b, message, other);
		}
	}

	public struct LayerMask
	{
		static Dictionary<string, int> names = new Dictionary<string, int> { ["Default"] = 0, ["TransparentFX"] = 1, ["Ignore Raycast"] = 2, ["Water"] = 4, ["UI"] = 5 };
		static int next = 8;
		// Unknown names get a new layer from 8 up on first use.
		public static int NameToLayer(string layerName)
		{
			if (layerName == null)
				return -1;
			if (!names.TryGetValue(layerName, out int l))
				names[layerName] = l = next++;
			return l;
		}
		public static int GetMask(params string[] layerNames)
		{
			int m = 0;
			foreach (string n in layerNames)
			{
				int l = NameToLayer(n);
				if (l >= 0 && l < 32)
					m |= 1 << l;
			}
			return m;
		}
	}

	// Orthographic: the view is 2 * orthographicSize high, centred on the camera, looking along forward.
	public class Camera : Behaviour
	{
		public float orthographicSize { get; set; } = 5;
		// The first active, enabled camera tagged MainCamera.
		public static Camera main
		{
			get
			{
				foreach (GameObject g in Engine.objects)
					if (g.activeInHierarchy && g.tag == "MainCamera" && g.GetComponent<Camera>() is Camera c && c.enabled)
						return c;
				return null;
			}
		}
		public Ray ScreenPointToRay(Vector3 p)
		{
			float h = orthographicSize, x = (p.x / Screen.width * 2 - 1) * h * Screen.width / Screen.height, y = (p.y / Screen.height * 2 - 1) * h;
			return new Ray(transform.position + transform.rotation * new Vector3(x, y, 0), transform.forward);
		}
	}
}
