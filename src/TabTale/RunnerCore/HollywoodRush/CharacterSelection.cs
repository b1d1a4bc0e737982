/*
 * Runs the character selection screen. Start first reads each CharacterData's item config and
 * inventory state from the models, which also sets its sort order, then sorts the list. It then
 * parents each character into a slider slot and its preview model under one shared preview point,
 * and focuses the first character in use. Touch gestures move the slider. A trigger on this object
 * makes whichever character collider enters it the currentCharacter, and UpdateCharacterInfo then
 * shows the select, unlock, price, IAP or share controls for it. Purchases, shop closing and sync
 * signals re-read the database and refresh that same currentCharacter.
 */
using System;
using System.Collections.Generic;
using TabTale;
using TabTale.Analytics;
using Tabtale.TTPlugins;
using UnityEngine;
using UnityEngine.UI;

namespace TabTale.RunnerCore.HollywoodRush
{
	public class CharacterSelection : GameView
	{
		[Inject]
		public ItemConfigModel itemConfigModel { get; set; }

		[Inject]
		public InventoryStateModel inventoryStateModel { get; set; }

		[Inject]
		public CurrencyStateModel currencyStateModel { get; set; }

		[Inject]
		public PlayerStateModel playerStateModel { get; set; }

		[Inject]
		public BackButtonManager backButtonManager { get; set; }

		[Inject]
		public NetworkCheck networkCheck { get; set; }

		[Inject]
		public DeltaDNAManagerEvents deltaDna { get; set; }

		[Inject]
		public ModelSyncCompletedSignal modelSyncCompletedSignal { get; set; }

		[Inject]
		public SocialNetworkLoginCompletedSignal socialNetworkLoginCompletedSignal { get; set; }

		[Inject]
		public UnlockScreenCompletedSignal unlockScreenCompletedSignal { get; set; }

		[Inject]
		public IStoreManager storeManager { get; set; }

		/// <summary>
		/// Filled outside this class, then sorted in Start by orderInList. After that, the list
		/// index doubles as the slider slot and node index.
		/// </summary>
		public List<CharacterData> characters = new List<CharacterData>();

		/// <summary>
		/// The character the UI currently describes. Every button handler acts on it.
		/// </summary>
		public CharacterData currentCharacter;

		public CurrencyPanels currencyPanels;

		public CharSelectionUI charSelectionUI;

		public Transform characterPreview;

		public SlotSlider characterSlider;

		/// <summary>
		/// True only while a drag that began over a "SelectionRegion" collider is in progress.
		/// Drags started anywhere else never reach the slider.
		/// </summary>
		private bool startedDrag;

		public Transform contactingStorePanel;

		protected override void Start()
		{
			base.Start();
			// This must run before the sort, because it is what sets orderInList from the config's
			// "order" property.
			InitFromDatabase();
			characters.Sort((CharacterData p, CharacterData q) => p.orderInList.CompareTo(q.orderInList));
			characterSlider.CreateSlots(characters.Count);
			// Walks the slots, which were created one per character. Slot i takes the i-th
			// character in sorted order.
			for (int i = 0; i < characterSlider.slots.Count; i++)
			{
				characters[i].transform.parent = characterSlider.slots[i];
				characters[i].transform.localPosition = Vector3.zero;
				characters[i].transform.localRotation = Quaternion.Euler(Vector3.zero);
				characters[i].transform.localScale = Vector3.one;
				// All preview models share the characterPreview origin at double scale.
				// ShowCurrentCharacterPreviewModel then keeps only one of them active.
				characters[i].previewModel.transform.parent = characterPreview;
				characters[i].previewModel.transform.localPosition = Vector3.zero;
				characters[i].previewModel.transform.localRotation = Quaternion.identity;
				characters[i].previewModel.transform.localScale = Vector3.one * 2f;
			}
			// If no character is in use, the first one in sorted order is shown. Otherwise the
			// first in-use character wins.
			int currentIndex = 0;
			for (int j = 0; j < characters.Count; j++)
			{
				if (characters[j].inUse)
				{
					characterSlider.feelGoodScroller.SlideToNode(j);
					currentIndex = j;
					break;
				}
			}
			currentCharacter = characters[currentIndex];
			ShowCurrentCharacterPreviewModel();
			UpdateCharacterInfo(currentCharacter);
			TTouchKit.instance.DragGestureStartEvent += onDragStart;
			TTouchKit.instance.DragGestureEvent += onDragActive;
			TTouchKit.instance.DragGestureEndEvent += onDragEnd;
			TTouchKit.instance.tapGestureEvent += onTap;
			// Adds 0 to any missing currency so a HARD and a SOFT entry always exist. The
			// CurrencyPanels update methods read GetCurrency(...).value directly.
			GameElementData currency = currencyStateModel.GetCurrency(Currency.Type.HARD);
			if (null == currency)
			{
				currencyStateModel.IncreaseCurrency(Currency.Type.HARD, 0);
			}
			currency = currencyStateModel.GetCurrency(Currency.Type.SOFT);
			if (null == currency)
			{
				currencyStateModel.IncreaseCurrency(Currency.Type.SOFT, 0);
			}
			// The shop-closed event gets two handlers here, and both re-read the database. Both are
			// removed in OnDestroy, as are the gesture handlers.
			TTShop.instance.onShopClosedEvent += onShopClosedUpdateCurrencyPanels;
			contactingStorePanel.gameObject.SetActive(false);
			backButtonManager.AddBackButtonHandler(OnButtonBackAndroid);
			networkCheck.networkConnectionChangedSignal.AddListener(OnInternetConnectionCheck);
			AddListeners();
			// Subscribed after the other shop-closed handler, so the panels update before the
			// character info is refreshed.
			TTShop.instance.onShopClosedEvent += UpdateUIOnShopClosed;
		}

		/// <summary>
		/// Refreshes the button state after a possible purchase made in the shop.
		/// </summary>
		public void UpdateUIOnShopClosed()
		{
			InitFromDatabase();
			UpdateCharacterInfo(currentCharacter);
		}

		protected override void AddListeners()
		{
			base.AddListeners();
			modelSyncCompletedSignal.AddListener(OnSyncCompleted);
			socialNetworkLoginCompletedSignal.AddListener(OnSyncCompleted);
			unlockScreenCompletedSignal.AddListener(OnUnlockDone);
		}

		protected override void RemoveListeners()
		{
			base.RemoveListeners();
			modelSyncCompletedSignal.RemoveListener(OnSyncCompleted);
			socialNetworkLoginCompletedSignal.RemoveListener(OnSyncCompleted);
			unlockScreenCompletedSignal.RemoveListener(OnUnlockDone);
		}

		/// <summary>
		/// The compiler picks each overload by the signal's parameter types. Both overloads do the
		/// same thing: reload, hide share, and reselect the current character if it is owned.
		/// </summary>
		private void OnSyncCompleted(bool b, string s)
		{
			InitFromDatabase();
			charSelectionUI.btnShare.gameObject.SetActive(false);
			UpdateCharacterInfo(currentCharacter);
			onButtonSelectTap();
		}

		private void OnSyncCompleted()
		{
			InitFromDatabase();
			charSelectionUI.btnShare.gameObject.SetActive(false);
			UpdateCharacterInfo(currentCharacter);
			onButtonSelectTap();
		}

		private void OnUnlockDone()
		{
			Debug.LogError("[][][]   " + currentCharacter.itemConfigData.ToString());
			charSelectionUI.btnShare.gameObject.SetActive(false);
			// onButtonSelectTap does nothing unless the inventory already holds the item, so this
			// only reselects a character that was really unlocked.
			onButtonSelectTap();
		}

		public void OnUnlockCharacter()
		{
			// Ignored while an unlock screen is showing, so a second tap can't start another
			// purchase.
			if (UnlockScreen.screenActive)
			{
				return;
			}
			ItemConfigData item = itemConfigModel.GetItem(currentCharacter.itemConfigID);
			Debug.LogWarning("DEBUG>>>> Unlocking character " + item.id);
			// The store decides whether this is a currency or a real-money purchase. The item is
			// captured for the callback.
			storeManager.BuyItem(item.id, CurrencyType.AutoDetect).Done(delegate (BuyItemResult result)
			{
				OnUnlockResolved(result, item);
			});
		}

		[Inject]
		public DeltaDNAManagerEvents deltaDNAManagerEvents
		{
			get;
			set;
		}

		[Inject]
		public IAPConfigModel iapConfigModel
		{
			get;
			set;
		}

		[Inject]
		public IBillingService billingService
		{
			get;
			set;
		}

		/// <summary>
		/// The path depends on whether the store ran an in-app purchase. On a successful in-app
		/// purchase it refreshes the UI, removes any mystery look, and reports the real-money
		/// transaction. For a currency purchase it either opens the shop for the missing currency
		/// or unlocks the character and reports the spend. A failed in-app purchase only logs.
		/// </summary>
		public void OnUnlockResolved(BuyItemResult result, ItemConfigData itemConfigData)
		{
			Debug.LogWarning("DEBUG>>>> Unlocking character resolved with result " + result.resultCode + " for character " + itemConfigData.id + " was it iap? '" + result.purchaseIAPResult + "'");
			if (result.purchaseIAPResult != null)
			{
				if (result.purchaseIAPResult.result == BillingResult.Status.Success)
				{
					Debug.LogWarning("DEBUG>>>> Unlocking resolved was success and it was succesfull iap");
					UpdateCharacterInfo(currentCharacter);
					currencyPanels.UpdateCoins();
					currencyPanels.UpdateOscars();
					onButtonSelectTap();
					UnlockScreen.Create().UnlockCharacter(itemConfigData.id);
					// The UI and unlock screen are already updated above; only now are the mystery
					// flag cleared and the real materials put back.
					if (currentCharacter.mystery)
					{
						currentCharacter.mystery = false;
						currentCharacter.slotModel.gameObject.GetComponent<MysteryLook>().setNormalPreview();
						currentCharacter.previewModel.gameObject.GetComponent<MysteryLook>().setNormalPreview();
					}
					charSelectionUI.PopulateCharName(currentCharacter);
					IAPConfigData iapConfig = iapConfigModel.GetIAP(itemConfigData.iapConfigId);
					// Converts the local price to whole cents by truncation. For example, 1.99
					// becomes 199.
					int priceInCents = (int)(billingService.GetPriceInLocalCurrency(iapConfig.id) * 100m);
					string isoCurrencySymbol = billingService.GetISOCurrencySymbol(iapConfig.id);
					deltaDNAManagerEvents.RealMoneyItemTransactionEvenet(itemConfigData.id, itemConfigData.quantity, itemConfigData.name, "ITEM", priceInCents, isoCurrencySymbol, itemConfigData.name, "PURCHASE", result.purchaseIAPResult.purchasedItem.receipt, result.purchaseIAPResult.purchasedItem.transactionId);
				}
				else
				{
					Debug.LogWarning("DEBUG>>>> Unlocking resolved was success and it was BAD iap");
				}
			}
			else
			{
				// The item must have a currency cost whose key names a Currency.Type member. If no
				// cost matches, currencyCost is null, and if the key doesn't name a member,
				// Enum.Parse throws.
				GameElementData currencyCost = itemConfigData.costs.Find((GameElementData r) => r.type == GameElementType.Currency);
				Currency.Type currencyType = (Currency.Type)Enum.Parse(typeof(Currency.Type), currencyCost.key);
				if (result.resultCode == BuyItemResultCode.InsufficientCurrency)
				{
					// Sends the player to the store panel for the currency they are short of.
					TTShop.OpenShopStorePanel(currencyType);
					currencyPanels.UpdateOscars();
					currencyPanels.UpdateCoins();
				}
				else if (result.resultCode == BuyItemResultCode.Success)
				{
					UpdateCharacterInfo(currentCharacter);
					currencyPanels.UpdateCoins();
					currencyPanels.UpdateOscars();
					onButtonSelectTap();
					UnlockScreen.Create().UnlockCharacter(itemConfigData.id);
					deltaDNAManagerEvents.TransactionEvent(itemConfigData.id, 1, itemConfigData.name, "character", itemConfigData.costs[0].value, itemConfigData.costs[0].key, "GRIND", "character", "PURCHASE");
				}
			}
		}

		/// <summary>
		/// Does the same as the currency branch above, for callers that already know the item id
		/// and currency type, but sends no analytics event.
		/// </summary>
		public void OnUnlockResolved(BuyItemResult result, string id, Currency.Type curType)
		{
			if (result.resultCode == BuyItemResultCode.InsufficientCurrency)
			{
				TTShop.OpenShopStorePanel(curType);
				currencyPanels.UpdateOscars();
				currencyPanels.UpdateCoins();
			}
			else if (result.resultCode == BuyItemResultCode.Success)
			{
				UpdateCharacterInfo(currentCharacter);
				currencyPanels.UpdateCoins();
				currencyPanels.UpdateOscars();
				onButtonSelectTap();
				UnlockScreen.Create().UnlockCharacter(id);
			}
		}

		/// <summary>
		/// Goes back to the map and returns true to the back-button manager.
		/// </summary>
		public bool OnButtonBackAndroid()
		{
			onButtonBackTap();
			return true;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			networkCheck.networkConnectionChangedSignal.RemoveListener(OnInternetConnectionCheck);
			backButtonManager.RemoveBackButtonHandler(OnButtonBackAndroid);
			RemoveListeners();
			TTouchKit.instance.DragGestureStartEvent -= onDragStart;
			TTouchKit.instance.DragGestureEvent -= onDragActive;
			TTouchKit.instance.DragGestureEndEvent -= onDragEnd;
			TTouchKit.instance.tapGestureEvent -= onTap;
			// Only the shop singleton is checked for null here. Both shop-closed handlers added in
			// Start are removed.
			if (TTShop.instance != null)
			{
				TTShop.instance.onShopClosedEvent -= onShopClosedUpdateCurrencyPanels;
				TTShop.instance.onShopClosedEvent -= UpdateUIOnShopClosed;
			}
		}

		/// <summary>
		/// Ignored while the shop screen is open. Every hit along the ray is checked, so a
		/// SelectionRegion behind other colliders still starts the drag.
		/// </summary>
		public void onDragStart(Vector3 currentPos)
		{
			if (TTShop.screenActive)
			{
				return;
			}
			Ray ray = Camera.main.ScreenPointToRay(currentPos);
			RaycastHit[] hits = Physics.RaycastAll(ray);
			for (int i = 0; i < hits.Length; i++)
			{
				if (hits[i].collider.gameObject.CompareTag("SelectionRegion"))
				{
					startedDrag = true;
					characterSlider.OnSlideStart(currentPos);
					break;
				}
			}
		}

		public void onDragActive(Vector3 currentPos, Vector3 prevPos)
		{
			if (!TTShop.screenActive)
			{
				if (startedDrag)
				{
					// The third argument is the horizontal distance moved since the last event,
					// always zero or more.
					characterSlider.OnSlideActive(currentPos, prevPos, Mathf.Abs(currentPos.x - prevPos.x));
				}
			}
		}

		public void onDragEnd(Vector3 currentPos, Vector3 prevPos, float duration)
		{
			if (!TTShop.screenActive)
			{
				if (startedDrag)
				{
					characterSlider.OnSlideEnd(currentPos, prevPos, duration);
					startedDrag = false;
				}
			}
		}

		/// <summary>
		/// A Blocker anywhere in the hits cancels the tap, wherever it lies along the ray, because
		/// RaycastAll results are unordered. Otherwise the first hit with a CharacterData scrolls
		/// the slider to it.
		/// </summary>
		public void onTap(Vector3 inputPos)
		{
			if (TTShop.screenActive || UnlockScreen.screenActive)
			{
				return;
			}
			Ray ray = Camera.main.ScreenPointToRay(inputPos);
			RaycastHit[] hits = Physics.RaycastAll(ray);
			for (int i = 0; i < hits.Length; i++)
			{
				if (hits[i].collider.gameObject.CompareTag("Blocker"))
				{
					return;
				}
			}
			for (int j = 0; j < hits.Length; j++)
			{
				CharacterData character = hits[j].collider.gameObject.GetComponent<CharacterData>();
				if (character != null)
				{
					// This uses orderInList as the node index, while Start uses the sorted list
					// index. The two match when the orders are 0, 1, 2 and so on.
					characterSlider.feelGoodScroller.SlideToNode(character.orderInList);
					break;
				}
			}
		}

		/// <summary>
		/// Copies config and inventory state into each CharacterData. Owned characters only get
		/// their in-use flag and icon. Characters not owned also get their mystery flag, material
		/// setup and purchase type.
		/// </summary>
		public void InitFromDatabase()
		{
			for (int i = 0; i < characters.Count; i++)
			{
				CharacterData characterData = characters[i];
				ItemConfigData config = itemConfigModel.GetConfig(characterData.itemConfigID);
				characterData.itemConfigData = config;
				ItemData item = inventoryStateModel.GetItem(config.id);
				GenericPropertyData genericPropertyData = config.properties.Find((GenericPropertyData r) => r.id == "order");
				if (genericPropertyData != null)
				{
					// When the value doesn't parse, TryParse writes 0 into orderInList.
					int.TryParse(genericPropertyData.value, out characterData.orderInList);
				}
				characterData.gameName = config.name;
				if (item != null)
				{
					characterData.inUse = item.inUse;
					characterData.selectedIcon.gameObject.SetActive(item.inUse);
				}
				else
				{
					characterData.mystery = config.properties.Find((GenericPropertyData r) => r.id == "mystery") != null;
					// Both models cache their current materials before any mystery material goes
					// on, so setNormalPreview can restore them later.
					characterData.slotModel.gameObject.GetComponent<MysteryLook>().InitializeDefaultMaterials();
					characterData.previewModel.gameObject.GetComponent<MysteryLook>().InitializeDefaultMaterials();
					if (characterData.mystery)
					{
						characterData.slotModel.gameObject.GetComponent<MysteryLook>().setMysteryPreview();
						characterData.previewModel.gameObject.GetComponent<MysteryLook>().setMysteryPreview();
					}
					// The type is chosen in this order: an IAP id gives IAP. Otherwise the first
					// restriction gives COLLECTABLE for a State or FACEBOOK for an Item; any other
					// kind keeps the previous type. Otherwise a first cost in currency gives SOFT
					// when its key is "SOFT" and HARD for any other key. Anything else gives NONE.
					// For example, no IAP id, no restrictions and cost key "HARD" gives HARD.
					if (config.iapConfigId != string.Empty)
					{
						characterData.type = CharacterData.Type.IAP;
					}
					else if (config.restrictions.Count > 0)
					{
						if (config.restrictions[0].type == GameElementType.State)
						{
							characterData.type = CharacterData.Type.COLLECTABLE;
						}
						if (config.restrictions[0].type == GameElementType.Item)
						{
							characterData.type = CharacterData.Type.FACEBOOK;
						}
					}
					else if (config.costs.Count > 0)
					{
						GameElementData gameElementData = config.costs[0];
						if (gameElementData.type == GameElementType.Currency)
						{
							if (gameElementData.key == "SOFT")
							{
								characterData.type = CharacterData.Type.SOFT;
							}
							else
							{
								characterData.type = CharacterData.Type.HARD;
							}
						}
					}
					else
					{
						characterData.type = CharacterData.Type.NONE;
					}
				}
			}
		}

		public void onShopClosedUpdateCurrencyPanels()
		{
			currencyPanels.UpdateCoins();
			currencyPanels.UpdateOscars();
			InitFromDatabase();
		}

		/// <summary>
		/// Fires as slider slots move through this object's trigger. If the collider has no
		/// CharacterData, currentCharacter becomes null and the refresh is skipped.
		/// </summary>
		private void OnTriggerEnter(Collider other)
		{
			currentCharacter = other.gameObject.GetComponent<CharacterData>();
			if (currentCharacter != null)
			{
				ShowCurrentCharacterPreviewModel();
				UpdateCharacterInfo(currentCharacter);
			}
		}

		/// <summary>
		/// Hides every preview, then shows only the current one.
		/// </summary>
		public void ShowCurrentCharacterPreviewModel()
		{
			for (int i = 0; i < characters.Count; i++)
			{
				characters[i].previewModel.gameObject.SetActive(false);
			}
			currentCharacter.previewModel.gameObject.SetActive(true);
		}

		[Inject]
		public CollectibleConfigModel collectibleConfigModel
		{
			get;
			set;
		}

		[Inject]
		public ProgressStateModel progressStateModel
		{
			get;
			set;
		}

		/// <summary>
		/// Hides all buttons, then shows one set. An owned character in use gets "Selected", an
		/// owned character not in use gets "Select", and it returns early. A character not owned
		/// gets controls by type: price and Unlock, IAP price, collectible progress, or Share, and
		/// NONE gets none. After that the mystery or normal look is applied. The idle animation
		/// plays on currentCharacter's preview, whichever charData is passed.
		/// </summary>
		public void UpdateCharacterInfo(CharacterData charData)
		{
			currentCharacter.previewModel.GetComponent<IdleBreaker>().PlayRandomAnimation();
			charSelectionUI.PopulateCharName(charData);
			ItemConfigData item = itemConfigModel.GetConfig(charData.itemConfigID);
			ItemData itemData = inventoryStateModel.GetItem(item.id);
			charSelectionUI.HideAllButtons();
			if (itemData != null)
			{
				if (itemData.inUse)
				{
					charData.inUse = true;
					charSelectionUI.btnSelected.gameObject.SetActive(true);
					charData.selectedIcon.gameObject.SetActive(true);
					return;
				}
				charData.inUse = false;
				charSelectionUI.btnSelect.gameObject.SetActive(true);
				charData.selectedIcon.gameObject.SetActive(false);
				return;
			}
			switch (charData.type)
			{
				case CharacterData.Type.SOFT:
				case CharacterData.Type.HARD:
					// The cost key is parsed as a Currency.Type member to pick the price icon.
					charSelectionUI.PopulateNormalPrice(item.costs[0].value.ToString(), (Currency.Type)Enum.Parse(typeof(Currency.Type), item.costs[0].key));
					charSelectionUI.btnUnlock.gameObject.SetActive(true);
					break;
				case CharacterData.Type.IAP:
					charSelectionUI.btnIAP.gameObject.SetActive(true);
					charSelectionUI.btnIAPtext.text = TTShop.instance.GetLocalizedPrice(item.id);
					break;
				case CharacterData.Type.COLLECTABLE:
					{
						// The first restriction's key names the collectible config and its value
						// is the required count. With no progress recorded, the count shows as 0,
						// so needing 10 with 3 collected shows 3 of 10.
						int collectableValue = 0;
						int requiredValue = item.restrictions[0].value;
						CollectibleConfigData config = collectibleConfigModel.GetConfig(item.restrictions[0].key);
						string iconName = config.assets[0].value;
						GameElementData progress = progressStateModel.GetProgress(config.id);
						if (null != progress)
						{
							collectableValue = progress.value;
						}
						charSelectionUI.PopulateCollectablePrice(collectableValue, requiredValue, iconName);
						break;
					}
				case CharacterData.Type.FACEBOOK:
					charSelectionUI.btnShare.gameObject.SetActive(true);
					break;
			}
			if (charData.mystery)
			{
				charData.slotModel.gameObject.GetComponent<MysteryLook>().setMysteryPreview();
				charData.previewModel.gameObject.GetComponent<MysteryLook>().setMysteryPreview();
			}
			else
			{
				charData.slotModel.gameObject.GetComponent<MysteryLook>().setNormalPreview();
				charData.previewModel.gameObject.GetComponent<MysteryLook>().setNormalPreview();
			}
		}

		/// <summary>
		/// Clears the in-use flag in the inventory for owned characters, and the local flag and
		/// icon for all of them. onButtonSelectTap calls this before marking one character in use.
		/// </summary>
		public void DeselectAllCharacters()
		{
			for (int i = 0; i < characters.Count; i++)
			{
				ItemConfigData config = itemConfigModel.GetConfig(characters[i].itemConfigID);
				ItemData item = inventoryStateModel.GetItem(config.id);
				if (item != null)
				{
					inventoryStateModel.SetItemUnUsed(config.id);
				}
				characters[i].inUse = false;
				characters[i].selectedIcon.gameObject.SetActive(false);
			}
		}

		public void OnInternetConnectionCheck(bool b)
		{
			for (int i = 0; i < characters.Count; i++)
			{
				if (characters[i].mystery)
				{
				}
			}
		}

		public void onButtonSelectTap()
		{
			// Only an owned character can be selected. Everything is deselected first, so only the
			// current character stays in use.
			ItemConfigData config = itemConfigModel.GetConfig(currentCharacter.itemConfigID);
			ItemData item = inventoryStateModel.GetItem(config.id);
			if (item == null)
			{
				return;
			}
			DeselectAllCharacters();
			inventoryStateModel.SetItemInUse(config.id);
			currentCharacter.inUse = true;
			UpdateCharacterInfo(currentCharacter);
			currentCharacter.selectedIcon.gameObject.SetActive(true);
			// IdleBreakerID 1 is always used here, while random breakers may play 1 or 2.
			currentCharacter.previewModel.GetComponent<IdleBreaker>().PlayShowoffAnimation();
		}

		public void onButtonBackTap()
		{
			LevelLoader.LoadMap();
		}

		public void onButtonOpenShopEdgars()
		{
			TTShop.OpenShopStorePanel(Currency.Type.HARD);
		}

		public void onButtonOpenShopCoins()
		{
			TTShop.OpenShopStorePanel(Currency.Type.SOFT);
		}
	}
}
