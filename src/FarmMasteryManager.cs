/*
 * Builds one mastery card per ingredient after injection, ordered by plot position. Init walks
 * orderedIngredients and instantiates CardPrefab through the injected instantiator. It binds each
 * card's CardManager to the player's matching card data, parents the card under CardContainer
 * without keeping world position, and then calls the card's Init.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Zenject;


public class FarmMasteryManager : MonoBehaviour {

#pragma warning disable 0649
    
	[Inject] private GameService game;
	[Inject] private PlayerData player;
	[Inject] private GameInstantiator instantiator;
	[Inject] private PlotDatas plotDatas;

#pragma warning restore 0649

	public GameObject CardPrefab;
	public GameObject CardContainer;

    [PostInject]
	private void Init()
	{
		orderedIngredients().ForEach((ingredient)=>{
			var card = instantiator.Instantiate(CardPrefab);
			var cm = card.GetComponent<CardManager>();
			// First throws if the player has no card data for an ingredient.
			cm.data = player.CardDatas.First(d => d.IngredientName == ingredient);
			card.name = "Card" + ingredient;
			card.transform.SetParent(CardContainer.transform, false);
            cm.Init();
		});
	}

    //Get an list of all of the ingredient names lined up in order
    public List<string> orderedIngredients()
	{
        var ret = new List<string>();

        // Covers positions 1 through 9; a position may add several names.
        for(int i = 1; i < 10; i++)
        {
            ret.AddRange(game.PlotData.getPlotNamesForPosition(i));
        }

        return ret;
    }
}
