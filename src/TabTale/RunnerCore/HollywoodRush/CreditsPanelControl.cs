/*
 * Auto-scrolls the credits text upward after a one-second delay. Updates run through the delegate
 * chain "updated", which gets handlers swapped in and out: the delay counter first, then the
 * mover, and dragging pauses the mover. All timing uses unscaled time, so scrolling goes on while
 * the game is paused.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TabTale.RunnerCore.HollywoodRush
{
	public class CreditsPanelControl : MonoBehaviour, IBeginDragHandler, IEventSystemHandler, IDragHandler, IEndDragHandler
	{
		public Transform ScrollableText;

		private float movingStep;

		/// <summary>
		/// The local y at which scrolling stops.
		/// </summary>
		private float maxUpPos = 4350f;

		private float startPos = -1150f;

		/// <summary>
		/// Local units per second. At 60 frames per second, that is about 8.3 units per frame.
		/// </summary>
		private float speedOfMoving = 500f;

		private float delayTime = 1f;

		/// <summary>
		/// The handlers run each frame. IdleVoid stays in the chain so it is never null; calling a
		/// null delegate would throw.
		/// </summary>
		private VoidDelegate updated;

		private void Start()
		{
			startPos = ScrollableText.transform.localPosition.y;
			updated += CoreEventManager.IdleVoid;
			// Each handler is removed before it is added, so it is never subscribed twice.
			updated -= DelayStartOfMovigText;
			updated += DelayStartOfMovigText;
		}

		private void Update()
		{
			updated();
		}

		private void DelayStartOfMovigText()
		{
			delayTime -= Time.unscaledDeltaTime;
			// Swaps itself out for MovingText once the delay runs out. Removing itself during the
			// call is allowed, because the delegate invocation list was fixed when the call began.
			if (delayTime < 0f)
			{
				updated -= DelayStartOfMovigText;
				updated -= MovingText;
				updated += MovingText;
			}
		}

		private void MovingText()
		{
			if (ScrollableText.transform.localPosition.y < maxUpPos)
			{
				movingStep = Time.unscaledDeltaTime * speedOfMoving;
				ScrollableText.transform.localPosition += Vector3.up * movingStep;
			}
			else
			{
				updated -= MovingText;
			}
		}

		private void HideText()
		{
		}

		/// <summary>
		/// Pauses the automatic scrolling while the player drags.
		/// </summary>
		public void OnBeginDrag(PointerEventData point)
		{
			updated -= MovingText;
		}

		public void OnDrag(PointerEventData point)
		{
		}

		public void OnEndDrag(PointerEventData point)
		{
			// Resumes after a drag, with one subscription even if the delay already added it. If the
			// text is already at the top, MovingText removes itself on the next frame.
			updated -= MovingText;
			updated += MovingText;
		}
	}
}
