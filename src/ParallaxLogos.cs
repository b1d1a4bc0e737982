/*
 * Starts an endless fade in and out on each background logo sprite. Each logo gets its own random
 * delay and speed, so the logos pulse out of step.
 */
using System;
using UnityEngine;

public class ParallaxLogos : MonoBehaviour
{
	public BackgroundLogo[] logos = new BackgroundLogo[8];

	public Vector2 clampX = new Vector2(-1f, 1f);

	public Vector2 clampY = new Vector2(-1f, 1f);

	private Vector3 pos = Vector3.zero;

	private void Start()
	{
		pos = transform.localPosition;
		for (int i = 0; i < logos.Length; i++)
		{
			// The random delay is between 0 and 6 seconds and the duration between 2 and 5
			// seconds, so the logos don't fade together.
			logos[i].tweenLogo(UnityEngine.Random.Range(0f, 6f), UnityEngine.Random.Range(2f, 5f));
		}
	}
}
[Serializable]
public class BackgroundLogo
{
	public SpriteRenderer image;

	public GoTween tween;

	/// <summary>
	/// Any earlier tween is destroyed first, so calling this again never leaves two tweens fighting
	/// over one sprite. The alpha starts at 0 and ping-pongs to 0.25 without end, since -1
	/// iterations means infinite in GoKit.
	/// </summary>
	public void tweenLogo(float delay, float duration)
	{
		if (tween != null)
		{
			tween.destroy();
		}
		Color color = image.color;
		color.a = 0f;
		image.color = color;
		color.a = 0.25f;
		tween = Go.to(image, duration, new GoTweenConfig().colorProp("color", color, false).setIterations(-1, GoLoopType.PingPong).setDelay(delay));
	}
}
