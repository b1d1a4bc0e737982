using UnityEngine;
using UnityEngine.UI;

namespace TabTale.RunnerCore.HollywoodRush
{
	/// <summary>
	/// One character of the selection screen: its item config, how it is unlocked, its slot and
	/// preview models and its "selected" icon.
	/// </summary>
	public class CharacterData : MonoBehaviour
	{
		public enum Type
		{
			NONE,
			SOFT,
			HARD,
			IAP,
			COLLECTABLE,
			FACEBOOK
		}

		public string itemConfigID;
		public ItemConfigData itemConfigData;
		public string gameName;
		public Type type;
		public bool inUse;
		public bool mystery;
		// Filled from the config's "order" property; the character's slot index.
		public int orderInList;
		public Transform previewModel;
		public Transform slotModel;
		public Transform selectedIcon;
	}

	/// <summary>
	/// The selection screen's info and buttons: the character's name, and the one control its state
	/// calls for (Selected, Select, a price with Unlock, an IAP price, collectable progress, Share).
	/// </summary>
	public class CharSelectionUI : MonoBehaviour
	{
		public Text charName;
		public Transform btnSelected;
		public Transform btnSelect;
		public Transform btnUnlock;
		public Text priceText;
		public Image priceIcon;
		public Sprite softIcon;
		public Sprite hardIcon;
		public Transform btnIAP;
		public Text btnIAPtext;
		public Transform btnShare;
		public Transform collectablePanel;
		public Text collectableText;
		public Image collectableIcon;
		public Sprite[] collectableIcons = new Sprite[0];

		public void HideAllButtons()
		{
			foreach (Transform t in new[] { btnSelected, btnSelect, btnUnlock, btnIAP, btnShare, collectablePanel })
			{
				if (t != null)
				{
					t.gameObject.SetActive(false);
				}
			}
		}

		// A mystery character keeps its name hidden.
		public void PopulateCharName(CharacterData data)
		{
			Ui.SetText(charName, data.mystery ? "???" : data.gameName);
		}

		public void PopulateNormalPrice(string price, Currency.Type currency)
		{
			Ui.SetText(priceText, price);
			if (priceIcon != null)
			{
				priceIcon.sprite = currency == Currency.Type.HARD ? hardIcon : softIcon;
			}
		}

		// Collected / required, with the icon (sprite named iconName) of the collectable.
		public void PopulateCollectablePrice(int collected, int required, string iconName)
		{
			collectablePanel.gameObject.SetActive(true);
			Ui.SetText(collectableText, collected + "/" + required);
			Sprite icon = System.Array.Find(collectableIcons, s => s != null && s.name == iconName);
			if (collectableIcon != null && icon != null)
			{
				collectableIcon.sprite = icon;
			}
		}
	}
}
