using System;
using UnityEngine;
using UnityEngine.UI;

namespace TabTale.RunnerCore.HollywoodRush
{
	/// <summary>
	/// Shows the player's HARD and SOFT balances, labelled oscars and coins, as comma-formatted
	/// text. Start adds 0 to any missing currency first, because the update methods read
	/// GetCurrency(...).value without a null check. The add buttons grant a fixed amount and
	/// refresh only the label they changed.
	/// </summary>
	public class CurrencyPanels : GameView
	{
		[Inject]
		public CurrencyStateModel currencyStateModel { get; set; }

		public Text oscarsAmount;

		public Text coinsAmount;

		private void Start()
		{
			base.Start();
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
			UpdateCoins();
			UpdateOscars();
		}

		public void UpdateOscars()
		{
			// Other screens call this after a purchase or a shop visit to keep the label in step
			// with the model.
			oscarsAmount.text = FormatUtility.GetCommaFormatedPrice(currencyStateModel.GetCurrency(Currency.Type.HARD).value);
		}

		public void UpdateCoins()
		{
			coinsAmount.text = FormatUtility.GetCommaFormatedPrice(currencyStateModel.GetCurrency(Currency.Type.SOFT).value);
		}

		public void onButtonAddOscars()
		{
			// Grants 10 HARD. The coins button below grants 5000 SOFT.
			currencyStateModel.IncreaseCurrency(Currency.Type.HARD, 10);
			UpdateOscars();
		}

		public void onButtonAddCoins()
		{
			currencyStateModel.IncreaseCurrency(Currency.Type.SOFT, 5000);
			UpdateCoins();
		}
	}
}
