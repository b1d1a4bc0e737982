using strange.extensions.context.impl;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace TabTale.RunnerCore.HollywoodRush
{
	/// <summary>
	/// The map scene: its camera, its gates and the level markers. Each marker shows its level's
	/// stars, and each gate is open or closed as the player state says.
	/// </summary>
	public class MapManager : MonoBehaviour
	{
		public GameObject[] gateObjects = new GameObject[0];
		public Camera camera;
		public MapLevelsManager levels;

		private int _stars = -1;

		// Stars collected over all levels (read once, until ResetLocalVariables).
		public int collectedStars
		{
			get
			{
				if (_stars < 0)
				{
					_stars = 0;
					foreach (LevelNumberScipt marker in FindObjectsOfType<LevelNumberScipt>())
					{
						_stars += System.Math.Max(levels.levelStars(marker.levelId), 0);
					}
				}
				return _stars;
			}
		}

		private void Start()
		{
			setupButtonsAndGates();
		}

		// Forgets what was read from the models (e.g. after a sync changed them).
		public void ResetLocalVariables()
		{
			_stars = -1;
		}

		public void setupButtonsAndGates()
		{
			PlayerStateModel player = Context.firstContext.injectionBinder.GetInstance<PlayerStateModel>();
			foreach (LevelNumberScipt marker in FindObjectsOfType<LevelNumberScipt>())
			{
				Ui.SetText(marker.starsText, System.Math.Max(levels.levelStars(marker.levelId), 0).ToString());
			}
			for (int i = 0; i < gateObjects.Length; i++)
			{
				LevelNumberScipt marker = gateObjects[i].GetComponentInParent<LevelNumberScipt>();
				if (marker != null)
				{
					marker.gateIndex = i;
					marker.isUnlocked = player.IsGateUnlocked(i);
				}
			}
		}
	}

	/// <summary>
	/// A level marker on the map (a gate's parent). Clicked: an open level loads; a closed gate
	/// opens the key panel when enough stars are collected, else the locked-gate panel.
	/// </summary>
	public class LevelNumberScipt : MonoBehaviour
	{
		public string levelId = "1";
		public int gateIndex = -1;
		public GameObject lockedLook;
		public Text starsText;

		private bool _unlocked = true;

		public bool isUnlocked
		{
			get { return _unlocked; }
			set
			{
				_unlocked = value;
				Ui.Show(lockedLook, !value);
			}
		}

		public void OnClick()
		{
			if (_unlocked)
			{
				LevelLoader.LoadLevel(levelId);
				return;
			}
			MapGuiControl gui = FindObjectOfType<MapGuiControl>();
			MapManager map = FindObjectOfType<MapManager>();
			int collected = map.collectedStars;
			int required = map.levels.starsRequiredForGate(gateIndex);
			gui.keyUnlocksGateIndex = gateIndex;
			if (collected >= required)
			{
				gui.setKeyPanelStarNumbers(collected, required);
				gui.ActivateKeyPanel();
			}
			else
			{
				gui.ClickedOnLockedGate(collected, required);
			}
		}
	}

	/// <summary>
	/// Scene changes: "Map", "CharacterSelection", "Level" (the level picked is kept for it).
	/// </summary>
	public static class LevelLoader
	{
		public static string selectedLevel = "1";

		public static void LoadMap()
		{
			SceneManager.LoadScene("Map");
		}

		public static void LoadLevel(string levelId)
		{
			selectedLevel = levelId;
			SceneManager.LoadScene("Level");
		}

		public static void LoadCustomScene(string sceneName)
		{
			SceneManager.LoadScene(sceneName);
		}
	}

	public static class InitialCharacterSelect
	{
		// The first character is picked on the character selection screen.
		public static void CreateCharSelectScreen()
		{
			LevelLoader.LoadCustomScene("CharacterSelection");
		}
	}

	/// <summary>
	/// Opens the map's credits panel (the GameObject with CreditsPanelControl, set by the scene).
	/// </summary>
	public static class CreditsPanelManager
	{
		public static GameObject panel;

		public static void OpenCreditsPanel()
		{
			if (panel != null)
			{
				panel.SetActive(true);
			}
		}
	}
}
