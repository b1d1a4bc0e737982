/*
 * Checks when the view starts whether any in-use inventory item has category "char". If none does,
 * it asks the popup manager to show it, and Show then opens the initial character selection
 * screen. On destroy it takes itself out of the popup queue.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TabTale.RunnerCore.HollywoodRush
{
	public class CheckIsThereDefaultCharacter : GameView, IPopupable
	{
		[Inject]
		public InventoryStateModel inventoryStateModel
		{
			get;
			set;
		}

		[Inject]
		public PopUpManager popUpManager
		{
			get;
			set;
		}

		/// <summary>
		/// Holds the last result of GetItemsInUse, refreshed on each check.
		/// </summary>
		private List<ItemData> items;

		protected override void Start()
		{
			base.Start();
			if (!PlayerContainDefaultChar())
			{
				// The popup manager decides when Show is actually called.
				popUpManager.RequestToShow(this);
			}
		}

		public bool PlayerContainDefaultChar()
		{
			items = inventoryStateModel.GetItemsInUse();
			for (int i = 0; i < items.Count; i++)
			{
				if (items[i].category == "char")
				{
					return true;
				}
			}
			return false;
		}

		public void Show()
		{
			InitialCharacterSelect.CreateCharSelectScreen();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			popUpManager.Remove(this);
		}
	}
}
