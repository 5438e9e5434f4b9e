/*
 * Holds one upgrade's id, price and booster. The id's text before its first underscore names its
 * plot, and a "player_" prefix marks a global upgrade.
 */
using UnityEngine;
using Big;

public class UpgradeItem
{
	public const string GLOBAL_PREFIX = "player_";
	public string id;
	public BigDouble price;
	public Booster booster;

	public UpgradeItem (string id, BigDouble price, Booster booster)
	{
		this.id = id;
		this.price = price;
		this.booster = booster;
	}

	public string PlotKey (){
		return PlotData.NameKey (PlotName ());
	}

	public string PlotName (){
		return id.Split (new char[]{ '_' }) [0];
	}

	public bool isGlobal (){
		return id.StartsWith (GLOBAL_PREFIX);
	}
}
