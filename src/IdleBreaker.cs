/*
 * Plays occasional "idle breaker" animations on an Animator so an idle character doesn't stand
 * perfectly still. Each frame adds elapsed time to a counter, and after a random interval it may
 * fire a breaker, unless play is off or a state tagged "Breaker" is already running.
 */
using System;
using UnityEngine;

public class IdleBreaker : MonoBehaviour
{
	public Animator animator;

	public float minInterval = 1f;

	public float maxInterval = 2.5f;

	public int chanceToPlay = 50;

	public bool play = true;

	/// <summary>
	/// Seconds to wait before the next roll. It is re-drawn between minInterval and maxInterval
	/// each time it elapses.
	/// </summary>
	private float interval;

	private float counter;

	protected void Start()
	{
		interval = UnityEngine.Random.Range(minInterval, maxInterval);
		animator.Play("Idle");
	}

	private void Update()
	{
		if (!play)
		{
			return;
		}
		// While a breaker state plays on layer 0, the counter stops, so the next wait starts only
		// after that animation ends.
		if (animator.GetCurrentAnimatorStateInfo(0).IsTag("Breaker"))
		{
			return;
		}
		counter += Time.deltaTime;
		if (counter >= interval)
		{
			counter = 0f;
			interval = UnityEngine.Random.Range(minInterval, maxInterval);
			// Draws an integer from 0 to 100. With chanceToPlay 50, the values 0 through 50 pass,
			// which is 51 of 101 outcomes.
			if (UnityEngine.Random.Range(0, 101) <= chanceToPlay)
			{
				PlayRandomAnimation();
			}
		}
	}

	public void PlayRandomAnimation()
	{
		// The integer overload of Random.Range excludes its upper bound, so the ID is 1 or 2.
		animator.SetFloat("IdleBreakerID", UnityEngine.Random.Range(1, 3));
		animator.SetTrigger("IdleBreaker");
	}

	public void PlayShowoffAnimation()
	{
		animator.SetFloat("IdleBreakerID", 1f);
		animator.SetTrigger("IdleBreaker");
	}
}
