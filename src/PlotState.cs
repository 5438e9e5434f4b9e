/*
 * Mutable per-plot state held as reactive properties so UI can bind to it. The file also has the
 * loaders that rebuild this state from saved JSON and the reset used on prestige. Loading starts
 * from the constructor's defaults and overwrites each value from the JSON, falling back to the
 * same defaults when a key is absent.
 */
using UniRx;
using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]
public class PlotState {

	public ReactiveProperty<bool> Farming {get; set;}
	public ReactiveProperty<DateTime> FarmingStarted {get; set;}
	public ReactiveProperty<float> FarmTimer {get; set;}
	public ReactiveProperty<float> AccumulatedCrop {get; set;}
	public ReactiveProperty<float> ProductionAmount { get; set; }
	public ReactiveProperty<bool> Locked { get; set; }
	public ReactiveProperty<bool> Farmer { get; set; }
	public ReactiveProperty<float> SeedUpgradeProfitMultiplier { get; set; }
	public ReactiveCollection<string> FriendFarmers { get; set; }
	public ReactiveProperty<float> PriceMultiplier;

	/// <summary>
	/// Defaults: not farming, locked, no farmer, zero timer and crop, and every multiplier at 1;
	/// friend farmers start empty.
	/// </summary>
	public PlotState(string name = "", float timer = 1.0f) {
		Farming	= new ReactiveProperty<bool>(false);
		FarmingStarted	= new ReactiveProperty<DateTime>(default(DateTime));
		FarmTimer = new ReactiveProperty<float>(0f);
		AccumulatedCrop = new ReactiveProperty<float>(0f);
		ProductionAmount = new ReactiveProperty<float>(1.0f);
        Locked = new ReactiveProperty<bool>(true);
        Farmer = new ReactiveProperty<bool>(false);
		SeedUpgradeProfitMultiplier = new ReactiveProperty<float>(1.0f);
		FriendFarmers = new ReactiveCollection<string>();
        PriceMultiplier = new ReactiveProperty<float>(1f);
	}

	/// <summary>
	/// Reads each array element's string value in order; a null object gives an empty list.
	/// </summary>
	public static List<string> JSONToCurrentPlotNames( JSONObject obj ) {
	
		List<string> plotNames = new List<string>();

		if (obj != null) {
			for( int i = 0; i < obj.Count; ++i ) {
				plotNames.Add( obj[ i ].str );
			}
		}

		return plotNames;
	}

	public static List<string> JSONToNonDefaultPlotsDiscoveredThisSeason( JSONObject obj ) {
	
		List<string> plotNames = new List<string>();

		if (obj != null) {
			for( int i = 0; i < obj.Count; ++i ) {
				plotNames.Add( obj[ i ].str );
			}
		}

		return plotNames;
	}

	/// <summary>
	/// Each key of the object is a plot name, mapped to a state built from its value.
	/// </summary>
	public static Dictionary<string, PlotState> JSONToPlotStates( JSONObject obj ) {
	
        Dictionary<string, PlotState> nameToPlot = new Dictionary<string, PlotState>();
	
		foreach( string key in obj.keys ) {
            nameToPlot.Add( key, JSONToPlotState( obj[ key ] ) );
		}

        return nameToPlot;
	}

	static PlotState JSONToPlotState( JSONObject plot ) { 

		// The nested {Value = ...} initializers set the value on the property the constructor
		// already created instead of replacing it, so only FriendFarmers gets a new collection
		// object.
		return new PlotState(){
            Farming = {Value = plot.asBool("Farming", () => false)},
            FarmingStarted = {Value = plot.asCustom<DateTime>("FarmingStarted", f => DateTime.Parse(f.str), () => default(DateTime))},
            FarmTimer = {Value = plot.asFloat("FarmTimer", () => 0f)}, 
            AccumulatedCrop = {Value = plot.asFloat("AccumulatedCrop", () => 0f)},
            ProductionAmount = {Value = plot.asFloat("ProductionAmount", () => 1f)}, 
            Locked = {Value = plot.asBool("Locked", () => true)}, 
            Farmer = {Value = plot.asBool("Farmer", () => false)}, 
            SeedUpgradeProfitMultiplier = {Value = plot.asFloat("SeedUpgradeProfitMultiplier", () => 1f) }, 
            PriceMultiplier = { Value = plot.asFloat("PriceMultiplier" , () => 1f)},
            FriendFarmers = plot.asCustom<ReactiveCollection<string>>("FriendFarmers", f => new ReactiveCollection<string>(JSONToFriendFarmerIDs(f)), () => new ReactiveCollection<string>())
        };
	}

	static List<string> JSONToFriendFarmerIDs( JSONObject obj ) {
	
		List<string> friendFarmerIds = new List<string>();

		if (obj != null) {
			for( int i = 0; i < obj.Count; ++i ) {
				friendFarmerIds.Add( obj[ i ].str );
			}
		}

		return friendFarmerIds;
	}

    /// <summary>
    /// Resets every value to its constructor default except FriendFarmers, which keeps its assigned
    /// IDs across a prestige. Values are set on the existing properties, so subscribers stay
    /// attached and see the reset.
    /// </summary>
    public void DoPrestige() {
        Farming.Value = false;
        FarmingStarted.Value = default(DateTime);
        FarmTimer.Value = 0f;
        AccumulatedCrop.Value = 0f;
        ProductionAmount.Value = 1f;
        Locked.Value = true;
        Farmer.Value = false;
        SeedUpgradeProfitMultiplier.Value = 1f;
        PriceMultiplier.Value = 1f;
    }
}
