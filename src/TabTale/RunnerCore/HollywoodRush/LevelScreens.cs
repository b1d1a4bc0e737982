using System;
using strange.extensions.context.impl;
using UnityEngine;
using UnityEngine.UI;

namespace TabTale.RunnerCore.HollywoodRush
{
	/// <summary>
	/// The pause screen. It owns the level's back-key handler: the back key pauses a running level
	/// and resumes a paused one.
	/// </summary>
	public class PauseScreen : MonoBehaviour
	{
		// Set when the pause came from the pause button rather than the back key.
		public bool fromTap;

		public BackButtonManager backButtonManager
		{
			get { return Context.firstContext.injectionBinder.GetInstance<BackButtonManager>(); }
		}

		// Returns false to stay registered for the next press; true (dropped) once the level is gone.
		public bool OnBackButton()
		{
			LevelUI ui = LevelUI.instance;
			if (ui == null)
			{
				return true;
			}
			if (ui.state == LevelUI.State.PAUSE)
			{
				ui.ButtonResume();
			}
			else if (ui.state == LevelUI.State.RUN)
			{
				fromTap = false;
				ui.SetState(LevelUI.State.PAUSE);
			}
			return false;
		}
	}

	/// <summary>
	/// The revive offer: its price, the video button (once per run) and a countdown of
	/// LevelUI.reviveDuration real seconds, held while the screen is locked (timeScale 0); when it
	/// runs out the run ends (endIdle).
	/// </summary>
	public class ReviveScreen : MonoBehaviour
	{
		public Transform videoReward;
		public Text costText;
		public Text timerText;
		public RectTransform timerFill;
		public VoidDelegate updater = CoreEventManager.IdleVoid;

		private float _left;
		private float _duration;

		public void Initialize()
		{
			videoReward.gameObject.SetActive(!GameRuntime.Runtime.isReviveVideoWatched);
			Ui.SetText(costText, GameRuntime.Runtime.reviveCost.ToString());
			updater = CoreEventManager.IdleVoid;
		}

		private void OnEnable()
		{
			_duration = _left = LevelUI.instance != null ? LevelUI.instance.reviveDuration : 0f;
			updater -= CountDown;
			if (_duration > 0f)
			{
				updater += CountDown;
			}
			Draw();
		}

		private void OnDisable()
		{
			updater -= CountDown;
		}

		private void CountDown()
		{
			if (Time.timeScale == 0f)
			{
				return;
			}
			_left -= Time.unscaledDeltaTime;
			Draw();
			if (_left <= 0f)
			{
				updater -= CountDown;
				GameEventManager.Events.endIdle();
			}
		}

		private void Draw()
		{
			Ui.SetText(timerText, Mathf.Ceil(Math.Max(_left, 0f)).ToString());
			Ui.Fill(timerFill, _duration > 0f ? _left / _duration : 0f);
		}
	}

	/// <summary>
	/// The end of a run: WIN or LOSE title, the score, the high-score badge and the buttons of that
	/// outcome (Continue for a win, Try again for a loss).
	/// </summary>
	public class RunEndScreen : MonoBehaviour
	{
		public enum State
		{
			WIN,
			LOSE,
			QUIT
		}

		public State state;
		public Text titleText;
		public Text scoreText;
		public GameObject highScoreBadge;
		public GameObject winButtons;
		public GameObject loseButtons;

		public void SetScreen(State state, float score, bool isHighScore)
		{
			this.state = state;
			Ui.SetText(titleText, state == State.WIN ? "Level complete!" : "Run over");
			Ui.SetText(scoreText, ((int)score).ToString());
			Ui.Show(highScoreBadge, isHighScore);
			Ui.Show(winButtons, state == State.WIN);
			Ui.Show(loseButtons, state != State.WIN);
		}
	}

	/// <summary>
	/// The level's objective on screen: it owns the Objective (built from the level config), shows
	/// "progress / requirement", what is left of the segment, a fill that eases to the segment's
	/// fraction, and the stars reached.
	/// </summary>
	public class ObjectiveProgressBar : MonoBehaviour
	{
		public Text progressText;
		public Text segmentText;
		public RectTransform fill;
		public GameObject[] stars = new GameObject[0];
		public float fillSpeed = 2f;
		public VoidDelegate updater = CoreEventManager.IdleVoid;
		public Objective objective;

		private float _shown;
		private float _target;

		public bool isStarAchieved
		{
			get { return objective != null && objective.stars > 0; }
		}

		public void Initialize()
		{
			if (objective != null)
			{
				objective.UnsubscribeFromEvents();
			}
			objective = new Objective();
			objective.description = GameRuntime.Runtime.currentLevelConfig.objective;
			objective.SubscribeToEvents();
			GameEvents events = GameEventManager.Events;
			events.objectiveStarReached -= OnStarReached;
			events.objectiveStarReached += OnStarReached;
			events.objectiveProgressed -= OnObjectiveProgressed;
			events.objectiveProgressed += OnObjectiveProgressed;
			updater = CoreEventManager.IdleVoid;
			_shown = _target = 0f;
			Ui.Fill(fill, 0f);
			Ui.SetText(progressText, "0 / " + objective.description.oneStarAmount);
			Ui.SetText(segmentText, objective.GetSegmentLeftMessage());
			OnStarReached(0);
		}

		public void OnObjectiveProgressed(int segment, float fraction, string progress)
		{
			Ui.SetText(progressText, progress);
			Ui.SetText(segmentText, objective.GetSegmentLeftMessage());
			// A new segment starts the fill from empty.
			if (fraction < _target)
			{
				_shown = 0f;
			}
			_target = fraction;
			updater -= AnimateFill;
			updater += AnimateFill;
		}

		// Shows the stars reached so far (the milestone, or more if the objective has them).
		public void OnStarReached(int milestone)
		{
			int count = Math.Max(milestone, objective != null ? objective.stars : 0);
			for (int i = 0; i < stars.Length; i++)
			{
				Ui.Show(stars[i], i < count);
			}
		}

		private void AnimateFill()
		{
			float step = fillSpeed * Time.unscaledDeltaTime;
			_shown = Math.Abs(_target - _shown) <= step ? _target : _shown + Math.Sign(_target - _shown) * step;
			Ui.Fill(fill, _shown);
			if (_shown == _target)
			{
				updater -= AnimateFill;
			}
		}
	}

	/// <summary>
	/// A HUD bar of an active powerup: its panel, a fill and the seconds left, counted in game time.
	/// </summary>
	[Serializable]
	public class PowerupBar
	{
		public RectTransform rootPanel;
		public RectTransform fill;
		public Text timeText;
		public Powerup.Type type;

		private float _duration;
		private float _left;

		// Setting it restarts the bar.
		public float duration
		{
			get { return _duration; }
			set
			{
				_duration = _left = value;
				Draw();
			}
		}

		public void Show()
		{
			rootPanel.gameObject.SetActive(true);
		}

		public void Hide()
		{
			rootPanel.gameObject.SetActive(false);
		}

		// One frame; true once the powerup has run out.
		public bool Update()
		{
			_left -= Time.deltaTime;
			Draw();
			return _left <= 0f;
		}

		private void Draw()
		{
			Ui.Fill(fill, _duration > 0f ? Math.Max(_left, 0f) / _duration : 0f);
			Ui.SetText(timeText, Mathf.Ceil(Math.Max(_left, 0f)).ToString());
		}
	}

	// A HUD panel shown or hidden as a whole.
	[Serializable]
	public class Panel
	{
		public RectTransform rootPanel;

		public void Show()
		{
			rootPanel.gameObject.SetActive(true);
		}

		public void Hide()
		{
			rootPanel.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Fades a graphic through a list of colours (e.g. the white flash of a revive), driven by
	/// LevelUI's update list. It hides the graphic when it ends fully transparent.
	/// </summary>
	[Serializable]
	public class ColorFader : IActivatable
	{
		public Graphic graphic;

		private Color[] _colors = { Color.white };
		private float _duration;
		private float _time;
		private bool _scaledTime;

		public void SetupFader(float duration, Color[] colors, bool scaledTime)
		{
			_duration = duration;
			_colors = (Color[])colors.Clone();
			_scaledTime = scaledTime;
		}

		public void Activate()
		{
			_time = 0f;
			graphic.gameObject.SetActive(true);
			graphic.color = _colors[0];
		}

		// Fades back from where it is to the first colour.
		public void Deactivate()
		{
			Array.Reverse(_colors);
			_time = Math.Max(_duration - _time, 0f);
		}

		public bool Update()
		{
			_time += _scaledTime ? Time.deltaTime : Time.unscaledDeltaTime;
			float t = _duration > 0f ? Mathf.Clamp(_time / _duration, 0f, 1f) : 1f;
			int last = _colors.Length - 1;
			float at = t * last;
			int i = Math.Min((int)at, Math.Max(last - 1, 0));
			graphic.color = last == 0 ? _colors[0] : Color.Lerp(_colors[i], _colors[i + 1], at - i);
			if (t < 1f)
			{
				return false;
			}
			if (_colors[last].a <= 0f)
			{
				graphic.gameObject.SetActive(false);
			}
			return true;
		}
	}

	// Null-tolerant UI writes, for the optional parts of a screen.
	internal static class Ui
	{
		public static void SetText(Text text, string value)
		{
			if (text != null)
			{
				text.text = value;
			}
		}

		public static void Show(GameObject go, bool on)
		{
			if (go != null)
			{
				go.SetActive(on);
			}
		}

		// Scales a fill bar horizontally to the fraction.
		public static void Fill(RectTransform fill, float fraction)
		{
			if (fill != null)
			{
				fill.localScale = new Vector3(fraction, 1f, 1f);
			}
		}
	}
}
