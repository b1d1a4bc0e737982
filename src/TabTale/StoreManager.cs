/*
 * Sells configured items through BuyItem, which returns a promise resolved with a result code. An
 * item with an IAP config id is paid through billing and granted only when the billing callback
 * reports Success. Any other item must meet every restriction and then pay its first cost before
 * it is granted. Granting adds currency for a currency item whose key parses, and otherwise raises
 * the item's inventory quantity.
 */
using System;
using Promises;
using UnityEngine;

namespace TabTale
{
	public interface IStoreManager
	{
		IPromise<BuyItemResult> BuyItem(string itemId, CurrencyType currencyType);
	}

	/// <summary>
	/// Buys configured items: IAP items through billing, the rest with their currency cost.
	/// A bought item is added to the inventory; a currency pack adds its quantity of currency.
	/// </summary>
	public class StoreManager : IStoreManager
	{
		private readonly ItemConfigModel items;
		private readonly IBillingService billing;
		private readonly CurrencyStateModel currency;
		private readonly InventoryStateModel inventory;
		private readonly ProgressStateModel progress;

		public StoreManager(ItemConfigModel items, IBillingService billing, CurrencyStateModel currency, InventoryStateModel inventory, ProgressStateModel progress)
		{
			this.items = items;
			this.billing = billing;
			this.currency = currency;
			this.inventory = inventory;
			this.progress = progress;
		}

		/// <summary>
		/// An unknown id or a non-IAP item resolves the promise before it is returned. An IAP item
		/// resolves it only when the billing callback runs, so callers must read the result through
		/// Done.
		/// </summary>
		public IPromise<BuyItemResult> BuyItem(string itemId, CurrencyType currencyType)
		{
			Promise<BuyItemResult> promise = new Promise<BuyItemResult>();
			ItemConfigData item = items.GetConfig(itemId);
			if (item == null)
			{
				Debug.LogWarning("StoreManager: no item " + itemId);
				promise.Resolve(new BuyItemResult { itemId = itemId, resultCode = BuyItemResultCode.Failed });
			}
			else if (!string.IsNullOrEmpty(item.iapConfigId))
			{
				billing.PurchaseItem(item.iapConfigId, (PurchaseIAPResult r) =>
				{
					// A null result counts as unpaid, so nothing is granted and the code is
					// Failed.
					bool paid = r != null && r.result == BillingResult.Status.Success;
					if (paid)
					{
						Grant(item);
					}
					promise.Resolve(new BuyItemResult { itemId = itemId, resultCode = paid ? BuyItemResultCode.Success : BuyItemResultCode.Failed, purchaseIAPResult = r });
				});
			}
			else
			{
				promise.Resolve(new BuyItemResult { itemId = itemId, resultCode = Pay(item) });
			}
			return promise;
		}

		private BuyItemResultCode Pay(ItemConfigData item)
		{
			// Restrictions are checked before anything is charged, and an empty restriction list
			// passes.
			if (!item.restrictions.TrueForAll(Met))
			{
				return BuyItemResultCode.RestrictionsNotMet;
			}
			// Only the first cost is charged, and an item with no costs is granted free.
			GameElementData cost = item.costs.Count > 0 ? item.costs[0] : null;
			if (cost != null && !currency.DecreaseCurrency(cost))
			{
				return BuyItemResultCode.InsufficientCurrency;
			}
			Grant(item);
			return BuyItemResultCode.Success;
		}

		private bool Met(GameElementData r)
		{
			switch (r.type)
			{
				case GameElementType.Currency:
					return currency.SufficientCurrency(r);
				case GameElementType.Item:
					ItemData owned = inventory.GetItem(r.key);
					return owned != null && owned.quantity >= r.value;
				default:
					// Any type other than Currency or Item is read as progress; for example, a
					// progress value of 3 against a required 5 fails.
					GameElementData p = progress.GetProgress(r.key);
					return p != null && p.value >= r.value;
			}
		}

		/// <summary>
		/// A reward (of a mystery box): currency, an item, or progress.
		/// </summary>
		public void Grant(GameElementData reward)
		{
			Currency.Type type;
			// A Currency reward whose type does not parse falls through to progress, as does every
			// type other than Item.
			if (reward.type == GameElementType.Currency && CurrencyStateModel.ParseType(reward, out type))
			{
				currency.IncreaseCurrency(type, reward.value);
			}
			else if (reward.type == GameElementType.Item)
			{
				inventory.IncreaseQuantity(reward.key, reward.value);
			}
			else
			{
				progress.IncreaseProgress(reward.key, reward.value);
			}
		}

		private void Grant(ItemConfigData item)
		{
			Currency.Type type;
			if (item.itemType == ItemType.Currency && Enum.TryParse(item.itemTypeKey, out type))
			{
				currency.IncreaseCurrency(type, item.quantity);
			}
			else
			{
				// Non-currency items, and currency items whose key does not parse, go to the
				// inventory with a quantity of at least one, so a quantity of 0 adds 1.
				inventory.IncreaseQuantity(item.id, Math.Max(1, item.quantity));
			}
		}
	}
}
