// Stand-in for the Unity engine's assets, animation, downloads and attributes: a small object model, not Unity.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	// No controller asset: the animator keeps the state played and its parameters.
	public class Animator : Behaviour
	{
		// State name -> tag, what the controller would hold; a state without a tag matches no tag.
		public Dictionary<string, string> stateTags = new Dictionary<string, string>();
		public string currentState { get; private set; }
		HashSet<string> triggers = new HashSet<string>();
		Dictionary<string, object> values = new Dictionary<string, object>();
		public void Play(string stateName) => currentState = stateName;
		public void SetTrigger(string name) => triggers.Add(name);
		public void ResetTrigger(string name) => triggers.Remove(name);
		public bool GetBool(string name) => triggers.Contains(name) || values.TryGetValue(name, out object v) && v is bool b && b;
		public void SetFloat(string name, float value) => values[name] = value;
		public float GetFloat(string name) => values.TryGetValue(name, out object v) && v is float f ? f : 0;
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			string tag = null;
			if (currentState != null)
				stateTags.TryGetValue(currentState, out tag);
			return new AnimatorStateInfo(tag);
		}
	}

	public struct AnimatorStateInfo
	{
		string tag;
		internal AnimatorStateInfo(string tag)
		{
			this.tag = tag;
		}
		public bool IsTag(string t) => tag != null && tag == t;
	}

	public enum FilterMode
	{
		Point, Bilinear
	}

	public class Texture : Object
	{
		public int width { get; set; }
		public int height { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width; this.height = height;
		}
	}

	// Blank placeholder art may be made with new Sprite().
	public class Sprite : Object
	{
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { name = texture?.name ?? "" };
	}

	public class Material : Object
	{
		public Material()
		{
		}
	}

	public class Renderer : Component
	{
		public Material material { get; set; }
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public class ParticleSystem : Component
	{
		public bool enableEmission { get; set; } = true;
	}

	// No network: a file:// URL loads the file (a PNG's size from its header); anything else fails
	// and, as in Unity, then has the 8x8 error texture. Done at once.
	public class WWW
	{
		public byte[] bytes { get; private set; }
		public Texture2D texture { get; }
		public bool isDone { get; }
		public WWW(string url)
		{
			texture = new Texture2D(8, 8);
			try
			{
				if (url != null && url.StartsWith("file://"))
					bytes = File.ReadAllBytes(url.Substring(7));
			}
			catch (Exception)
			{
			}
			byte[] b = bytes;
			if (b != null && b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
			{
				texture.width = b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19];
				texture.height = b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23];
				texture.name = Path.GetFileNameWithoutExtension(url);
			}
			isDone = true;
		}
	}

	// Gizmos draw only in the editor; here they draw nothing.
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static void DrawLine(Vector3 from, Vector3 to)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class HeaderAttribute : Attribute
	{
		public HeaderAttribute(string header)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class RangeAttribute : Attribute
	{
		public RangeAttribute(float min, float max)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute
	{
	}
}
