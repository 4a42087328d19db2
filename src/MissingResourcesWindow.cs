/*
 * Lists the resources a player is missing and prices them in gems. Populate hides all pooled
 * ResourceItem slots, then fills them in a fixed order (wealth, workers, discovery points,
 * blueprints, then each good) and adds each amount times its exchange rate to finalPrice.
 * OnBuyClick compares that sum with the player's credits: if it is higher, the gems store opens;
 * otherwise onBuyClick is invoked and the window closes. Slots are hidden again once the close
 * animation finishes.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.UI;

public class MissingResourcesWindow: WindowScript
{
	public Text gemsPriceText;
	
	public ResourceItem[] resourceItems;
	
	public Action onBuyClick;
	
	private float finalPrice;
	
	public void Populate(GameResources missingResources)
	{
		ClearResources();
		
		// index counts the filled slots. resourceItems needs at least one entry per positive
		// resource kind plus one per positive good, or indexing runs past the array.
		int index = 0;
		finalPrice = 0;
		
		if(missingResources.Wealth > 0)
		{
			resourceItems[index].gameObject.SetActive(true);
			resourceItems[index].PopulateWealth(StaticData.NumberFormat(missingResources.Wealth));
			
			finalPrice += missingResources.Wealth * StaticData.ExchangeRate.wealth;
			
			++index;
		}
		
		if(missingResources.Workers > 0)
		{
			resourceItems[index].gameObject.SetActive(true);
			resourceItems[index].PopulateWorkers(StaticData.NumberFormat(missingResources.Workers));
			
			finalPrice += missingResources.Workers * StaticData.ExchangeRate.workers;
			
			++index;
		}
		
		if(missingResources.DiscoveryPoints > 0)
		{
			resourceItems[index].gameObject.SetActive(true);
			resourceItems[index].PopulateDiscoveryPoints(missingResources.DiscoveryPoints.ToString());

			finalPrice += missingResources.DiscoveryPoints * StaticData.ExchangeRate.discovery_points;

			++index;
		}

		if(missingResources.RandomBlueprint > 0)
		{
			resourceItems[index].gameObject.SetActive(true);
			resourceItems[index].PopulateBlueprints(missingResources.RandomBlueprint.ToString());

			finalPrice += missingResources.RandomBlueprint * StaticData.ExchangeRate.blueprint;

			++index;
		}
		
		if(missingResources.Goods != null && missingResources.Goods.Count > 0)
		{
			foreach(KeyValuePair<int, int> entry in missingResources.Goods)
			{
				if(entry.Value > 0)
				{
					resourceItems[index].gameObject.SetActive(true);
					resourceItems[index].PopulateGoods(entry.Key, entry.Value.ToString());
					
					finalPrice += entry.Value * StaticData.ExchangeRate.goods;
					
					++index;
				}
			}
		}

		// The shown price is rounded up, so 12.3 displays as 13. OnBuyClick still compares the
		// unrounded sum with credits.
		gemsPriceText.text = StaticData.NumberFormat( Mathf.CeilToInt(finalPrice) );
	}


	public void OnBuyClick()
	{
		// When the player is short, onBuyClick is not invoked and this window stays open behind
		// the store.
		if(finalPrice > StaticData.Player.credits)
		{
			GemsStore.isComingFromSomewhere = true;
			GuiManager.gui.ShowGemsStore();
			return;
		}

		if(onBuyClick != null)
		{
			onBuyClick();
		}
		
		Close();
	}
	
	public void Close()
	{
		CloseWindow();
		GuiManager.gui.blackBackground.SetActive(false);
	}
	
	public override void OnCloseFinishedCallback()
	{
		ClearResources();
	}
	
	private void ClearResources()
	{
		// Hides every slot, including ones the next Populate will not use.
		for(int i = 0; i < resourceItems.Length; i++)
		{
			resourceItems[i].gameObject.SetActive(false);
		}
	}
}
