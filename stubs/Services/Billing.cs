// Stand-in for an app store's billing service: local prices; a purchase is unpaid unless the host sets the next answer.
using System;
using System.Collections.Generic;
using strange.extensions.signal.impl;
using UnityEngine;

namespace TabTale
{
	public class BillingResult
	{
		public enum Status
		{
			Success,
			Failed
		}
	}

	public class PurchasedItem
	{
		public string receipt;
		public string transactionId;
	}

	public class PurchaseIAPResult
	{
		public BillingResult.Status result;
		public PurchasedItem purchasedItem;
	}

	public interface IBillingService
	{
		string GetISOCurrencySymbol(string iapId);
		decimal GetPriceInLocalCurrency(string iapId);
		void RestorePurchases();
		Signal<bool> purchasesRestoredSignal { get; }
		void PurchaseItem(string iapId, Action<PurchaseIAPResult> done);
	}

	public class BillingService : IBillingService
	{
		private readonly Dictionary<string, decimal> prices;
		private readonly string isoSymbol;
		private BillingResult.Status nextAnswer = BillingResult.Status.Failed;
		private int transactions;

		public BillingService(IDictionary<string, decimal> prices, string isoSymbol)
		{
			this.prices = new Dictionary<string, decimal>(prices);
			this.isoSymbol = isoSymbol;
		}

		public Signal<bool> purchasesRestoredSignal { get; } = new Signal<bool>();

		// The answer of the next purchase only; later ones answer Failed again.
		public void SetNextPurchaseAnswer(BillingResult.Status status)
		{
			nextAnswer = status;
		}

		public string GetISOCurrencySymbol(string iapId)
		{
			return Known(iapId) ? isoSymbol : "";
		}

		public decimal GetPriceInLocalCurrency(string iapId)
		{
			return Known(iapId) ? prices[iapId] : 0m;
		}

		public void PurchaseItem(string iapId, Action<PurchaseIAPResult> done)
		{
			BillingResult.Status answer = Known(iapId) ? nextAnswer : BillingResult.Status.Failed;
			nextAnswer = BillingResult.Status.Failed;
			PurchaseIAPResult result = new PurchaseIAPResult { result = answer };
			if (answer == BillingResult.Status.Success)
			{
				transactions++;
				result.purchasedItem = new PurchasedItem { transactionId = "T" + transactions, receipt = "receipt:" + iapId + ":T" + transactions };
			}
			Debug.Log("Billing: PurchaseItem " + iapId + " -> " + answer);
			done(result);
		}

		public void RestorePurchases()
		{
			Debug.Log("Billing: RestorePurchases -> nothing restored");
			purchasesRestoredSignal.Dispatch(false);
		}

		private bool Known(string iapId)
		{
			if (iapId != null && prices.ContainsKey(iapId))
			{
				return true;
			}
			Debug.LogWarning("Billing: unknown IAP id " + iapId);
			return false;
		}
	}
}
