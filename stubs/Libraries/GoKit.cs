// Stand-in for the GoKit tween library: position and colour tweens advanced each frame by a hidden updater.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Only three ease types exist here; GoKit defines many more.
/// </summary>
public enum GoEaseType
{
	Linear,
	SineOut,
	BackOut
}

public enum GoLoopType
{
	RestartFromBeginning,
	PingPong
}

/// <summary>
/// Only a local position and one named Color property or field can be tweened here, unlike GoKit,
/// whose config also offers properties such as scale and rotation.
/// </summary>
public class GoTweenConfig
{
	internal bool hasPosition, positionRelative, colorRelative;
	internal Vector3 position;
	internal string colorName;
	internal Color color;
	internal float delay;
	internal GoEaseType easeType = GoEaseType.Linear;
	internal int iterations = 1;
	internal GoLoopType loopType = GoLoopType.RestartFromBeginning;

	public GoTweenConfig localPosition(Vector3 endValue, bool isRelative = false)
	{
		hasPosition = true;
		position = endValue;
		positionRelative = isRelative;
		return this;
	}

	public GoTweenConfig colorProp(string propertyName, Color endValue, bool isRelative = false)
	{
		colorName = propertyName;
		color = endValue;
		colorRelative = isRelative;
		return this;
	}

	public GoTweenConfig setDelay(float seconds)
	{
		delay = seconds;
		return this;
	}

	public GoTweenConfig setEaseType(GoEaseType type)
	{
		easeType = type;
		return this;
	}

	// iterations: -1 = for ever.
	public GoTweenConfig setIterations(int count, GoLoopType type)
	{
		iterations = count;
		loopType = type;
		return this;
	}
}

public class GoTween
{
	private readonly object target;
	private readonly float duration;
	private readonly GoTweenConfig config;
	private readonly Transform transform;
	private readonly PropertyInfo colorProperty;
	private readonly FieldInfo colorField;
	private readonly Vector3 fromPosition, toPosition;
	private readonly Color fromColor, toColor;
	private float time;

	public bool isDone { get; private set; }

	// Start values are taken now; a relative end is added to them.
	internal GoTween(object target, float duration, GoTweenConfig config)
	{
		this.target = target;
		this.duration = duration;
		this.config = config;
		Type type = target.GetType();
		if (config.hasPosition && (transform = target as Transform ?? (target as Component)?.transform) != null)
		{
			fromPosition = transform.localPosition;
			Vector3 v = config.position;
			toPosition = config.positionRelative ? new Vector3(fromPosition.x + v.x, fromPosition.y + v.y, fromPosition.z + v.z) : v;
		}
		if (config.colorName != null && ((colorProperty = type.GetProperty(config.colorName)) != null || (colorField = type.GetField(config.colorName)) != null))
		{
			fromColor = (Color)(colorProperty != null ? colorProperty.GetValue(target) : colorField.GetValue(target));
			Color c = config.color;
			toColor = config.colorRelative ? new Color(fromColor.r + c.r, fromColor.g + c.g, fromColor.b + c.b, fromColor.a + c.a) : c;
		}
		if ((config.hasPosition && transform == null) || (config.colorName != null && colorProperty == null && colorField == null))
		{
			Debug.LogWarning("Go.to: nothing to tween on " + target);
		}
	}

	public void destroy()
	{
		isDone = true;
	}

	internal void Advance(float deltaTime)
	{
		UnityEngine.Object unityTarget = target as UnityEngine.Object;
		if (isDone || (unityTarget is object && unityTarget == null))
		{
			isDone = true;
			return;
		}
		time += deltaTime;
		float t = time - config.delay;
		if (t < 0f)
		{
			return;
		}
		int iteration = duration > 0f ? (int)Math.Floor(t / duration) : int.MaxValue;
		float p = duration > 0f ? t / duration - iteration : 1f;
		if (config.iterations >= 0 && iteration >= config.iterations)
		{
			iteration = Math.Max(config.iterations - 1, 0);
			p = 1f;
			isDone = true;
		}
		if (config.loopType == GoLoopType.PingPong && iteration % 2 == 1)
		{
			p = 1f - p;
		}
		float e = p;
		if (config.easeType == GoEaseType.SineOut)
		{
			e = (float)Math.Sin(p * Math.PI / 2);
		}
		else if (config.easeType == GoEaseType.BackOut)
		{
			e = (p - 1f) * (p - 1f) * (2.70158f * (p - 1f) + 1.70158f) + 1f;
		}
		Vector3 a = fromPosition, b = toPosition;
		if (transform != null)
		{
			transform.localPosition = new Vector3(a.x + (b.x - a.x) * e, a.y + (b.y - a.y) * e, a.z + (b.z - a.z) * e);
		}
		Color f = fromColor, g = toColor;
		object c = new Color(f.r + (g.r - f.r) * e, f.g + (g.g - f.g) * e, f.b + (g.b - f.b) * e, f.a + (g.a - f.a) * e);
		colorProperty?.SetValue(target, c);
		colorField?.SetValue(target, c);
	}
}

public static class Go
{
	private static readonly List<GoTween> tweens = new List<GoTween>();
	private static GoUpdater updater;

	public static GoTween to(object target, float duration, GoTweenConfig config)
	{
		if (updater == null)
		{
			// First use, or the engine destroyed the updater (a reset): tweens of the old world are dropped.
			tweens.Clear();
			GameObject go = new GameObject("GoKit");
			UnityEngine.Object.DontDestroyOnLoad(go);
			updater = go.AddComponent<GoUpdater>();
		}
		GoTween tween = new GoTween(target, duration, config);
		tweens.Add(tween);
		return tween;
	}

	internal static void Update(float deltaTime)
	{
		foreach (GoTween tween in tweens.ToArray())
		{
			tween.Advance(deltaTime);
			if (tween.isDone)
			{
				tweens.Remove(tween);
			}
		}
	}
}

internal class GoUpdater : MonoBehaviour
{
	private void Update()
	{
		Go.Update(Time.deltaTime);
	}
}
