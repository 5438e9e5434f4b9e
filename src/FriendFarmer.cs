/*
 * Holds a helper's id, first name, play status, picture and profit booster, and rebuilds saved
 * helpers from JSON keyed by id. JSONToFriendFarmers passes each entry to JSONToFriendFarmer. That
 * method reads each field with a default and loads the picture from a PNG named after the id.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using Zenject;
using UniRx;

public class FriendFarmer {
	
	public string Id { get; set; } //Friend's Facebook Id (= "" for NPCs)
	public bool Playing { get; set; } //Has this friend played this game?
	public string Name { get; set; } //First Name
	public Texture2D ProfilePicture { get; set; } //Profile Pic
	public Booster Booster; //Booster thats provided to the player from having this farmer's help

	//Defaults to an empty farmer
	public FriendFarmer(string id="", string name="", bool playing=false)
	{
		Id = id;
		Name = name;
		Playing = playing;

		// Every helper, including the default one, carries a 0.02 profit booster paid in cash
		// currency.
		Booster = new Booster (BoosterType.profit, 0.02f, BoosterCurrency.currencyCash);
	}

    //Deserialize into a Dictioary of Farmer Ids
    public static Dictionary<string, FriendFarmer> JSONToFriendFarmers(JSONObject obj)
    {
        var ret = new Dictionary<string, FriendFarmer>();

        foreach(var key in obj.keys)
        {
            // Add throws on a duplicate key; keys come from the JSON object's keys, not from each
            // entry's Id.
            ret.Add(key, JSONToFriendFarmer(obj [key]));
        }

        return ret;
    }

	//Deserialize a Json Object into a FriendFarmer
	private static FriendFarmer JSONToFriendFarmer(JSONObject friend)
	{
		var retFriend = new FriendFarmer(string.Empty, string.Empty, false);

		retFriend.Id = JSONExtracting.asString(friend, "Id", () => string.Empty);
		retFriend.Name = JSONExtracting.asString (friend, "Name", () => string.Empty);
        retFriend.Playing = JSONExtracting.asBool(friend, "Playing", () => false);
        // The picture is read from the saved file "<Id>.png".
        retFriend.ProfilePicture = SaveLoad.LoadPNGAsTexture2D(retFriend.Id + ".png");

		return retFriend;
	}
}
