/*
 * Runs the social-network session: it starts the SDK once, tracks login state in reactive
 * properties, and after login fetches the player's profile, friend list and picture. Initialize
 * calls CallFBInit. The init callback, or one of two frame-polling watchers, leads to OnLoggedIn,
 * which wipes stored helpers when the signed-in user changes and then requests player data once
 * the internet is available. Adding helpers to a plot runs a friend selector, then a profile query
 * and a picture query for each friend, and ends in game.AddFriendFarmer. The flags and the profile
 * and friends caches are static; profile is reset at logout, so player data is fetched once per
 * login after a successful response.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using Facebook.MiniJSON;
using Zenject;
using UniRx;
using Facebook.Unity;

public class FacebookService : IInitializable {

#pragma warning disable 0649
    
	[Inject] SaveLoad saveLoad;
	[Inject] public GameService game;
	[Inject] LocalizationService localization;
    /// <summary>
    /// Every subscription below is tied to this object with AddTo, so it is disposed when the root
    /// is destroyed.
    /// </summary>
    [Inject(Id="Root")] GameObject root;

#pragma warning restore 0649

	UIManager UIm;
	DebugMenuManager m_debugMenu;

	//Prevents Init from being called multiple times
	private static bool InitCallbackCalled = false;

	//Prevent multiple firings of the login check once the facebook graph calls are complete
	private static bool OnLoggedInCalled = false;

	/// <summary>
	/// Friend entries from the last successful /me response, each a Dictionary&lt;string,
	/// object&gt;; null until APICallback has run.
	/// </summary>
	private static List<object> friends = null;
	/// <summary>
	/// Non-null from a parsed /me response until logout; this gates both RequestPlayersFBData and
	/// onAddFriendFarmerClicked.
	/// </summary>
	private static Dictionary<string, string> profile = null;

    /// <summary>
    /// True while the /me request is in flight, so a login and the connectivity subscription cannot
    /// both send it; APICallback clears it on success and on error.
    /// </summary>
    private bool m_requestingPlayerData;

	//Texture from the last direct app request response
	protected Texture2D lastResponseTexture;

	public Sprite ProfilePic = new Sprite();

    //Reactive Properties
    public ReactiveProperty<bool> IsLoggedToFacebook = new ReactiveProperty<bool>();
    /// <summary>
    /// Holds "none" until LoginToFacebook records the caller's tag, e.g. "FarmersDialog".
    /// </summary>
    public ReactiveProperty<string> LoginLocation = new ReactiveProperty<string>("none");
    /// <summary>
    /// Set to "FB_AppInvite" by SendAppInvite or "FB_Request" by onAddFriendFarmerClicked.
    /// </summary>
    public ReactiveProperty<string> FBAppInviteAttempt = new ReactiveProperty<string>("none");
    /// <summary>
    /// Receives every non-null invite result string, while FBAppInviteSuccess receives only the
    /// success strings.
    /// </summary>
    public ReactiveProperty<string> FBAppInviteCallback = new ReactiveProperty<string>("none");
    public ReactiveProperty<string> FBAppInviteSuccess = new ReactiveProperty<string>("none");


    string LastResponse = string.Empty;
	/// <summary>
	/// One Graph call returns the player's id and first name, plus up to 100 friends, each with
	/// first name, id and a 128x128 picture.
	/// </summary>
	string meQueryString = "/v2.4/me?fields=id,first_name,friends.limit(100).fields(first_name,id,picture.width(128).height(128))";
	/// <summary>
	/// Rebuilt for each selector call as comma-separated ids with a trailing comma.
	/// </summary>
	string FriendSelectorExcludeIds = string.Empty;
	protected string lastResponse = string.Empty;

	//Boot up facebook
	public void Initialize()
	{
		//Find Managers
		UIm = game.UI;
		// Requires a "menus" object with a "debugMenu" child in the scene, or this line throws.
		m_debugMenu = GameObject.Find ("menus").transform.Find ("debugMenu").GetComponent<DebugMenuManager>();

		//Init facebook
		CallFBInit();
	}


    private void disableAndroidDebug()
    {
        // Called both before FB.Init and again in OnInitComplete.
        AndroidJNIHelper.debug = false;
    }

	//InitFB if it's not been called
    private static bool InitFBCalled = false;
	private void CallFBInit()
	{
        // The flag is static, so a later instance skips FB.Init and runs OnInitComplete directly.
        if (!InitFBCalled)
        {
            disableAndroidDebug();
            FB.Init(
                OnInitComplete, 
                OnHideUnity);

            // The flag is set as soon as init is requested, not in its callback. The first watcher
            // checks every 30 frames for up to 50 ticks (about 1500 frames). It runs the login
            // path once, if init has finished and the SDK reports a session while
            // IsLoggedToFacebook is still false.
            InitFBCalled = true;

            //Manually handle the login and logout callbacks
            Observable
                .IntervalFrame(30)
                .Take(50)
                .Where(_ => InitCallbackCalled && !IsLoggedToFacebook.Value && FB.IsLoggedIn)
                .Take(1)
                .Subscribe(_ => HaxLogInCallback())
                .AddTo(root);
            
            // Checking starts after 55 ticks (1650 frames), past the end of the login watcher.
            // There is no limit before Where, so it keeps polling until init has finished with no
            // SDK session, then logs out once.
            Observable
                .IntervalFrame(30)
                .Skip(55)
                .Where(_ => InitCallbackCalled && !IsLoggedToFacebook.Value && !FB.IsLoggedIn)
                .Take(1)
                .Subscribe(_ => HaxLogOutCallBack())
                .AddTo(root);
        }
        else
        {
            // Refreshes login state from the current SDK session without initialising again.
            OnInitComplete();
        }

	}

    //Manually firing OnLoggedIn
    private void HaxLogInCallback()
    {
        IsLoggedToFacebook.Value=true;
        OnLoggedIn();
    }

    //Manually firing OnLogOut
    private void HaxLogOutCallBack()
    {
        IsLoggedToFacebook.Value = false;
        // Reached only when FB.IsLoggedIn is false, so OnLogOut skips FB.LogOut and the banner and
        // just resets the flags.
        OnLogOut();
    }


	//Called when the FB init call is complete
	void OnInitComplete()
	{
        disableAndroidDebug();
           
        //let the rest of the class know that the init has been called so that the login info can be loaded
		InitCallbackCalled = true;
        FB.Mobile.ShareDialogMode = ShareDialogMode.NATIVE;

		//If the player is still logged in when the game reboots, Fire off the OnLoggedIn call
        if (FB.IsLoggedIn)
		{
            // A session restored from a previous run follows the same OnLoggedIn path as a fresh
            // login.
            IsLoggedToFacebook.Value = true;
            OnLoggedIn();
		}
        else
        {
            IsLoggedToFacebook.Value = false;
        }
	}

	//Pause the game if it's closed
	void OnHideUnity(bool isGameShown)
	{
		if (!isGameShown)
		{
			// A timeScale of 0 freezes time-scaled updates while the SDK's UI covers the game;
			// showing the game sets it back to exactly 1.
			Time.timeScale = 0;
		} else
		{
			Time.timeScale = 1;
		}
	}

	//Set the login location
	public void LoginToFacebook(string LogLocation)
	{
		// The location is recorded even when no login is attempted, whether offline or already
		// logged in.
		LoginLocation.Value = LogLocation;

		//If no internet connection is available then fire off the no internet notification
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
            UIm.MakeNotificationBannerObject (localization.Text("CODE.Facebook.LoginFailed.Text"));
		} else if (!IsLoggedToFacebook.Value)
		{
			// LoginCallback decides the outcome from FB.IsLoggedIn, not from the result's
			// contents.
			FB.LogInWithReadPermissions(new List<string>() {"public_profile", "email", "user_friends"}, LoginCallback);
		}
	}

	//Logout of fb
	public void OnLogOut()
	{
		if (FB.IsLoggedIn) {
			FB.LogOut();
            UIm.MakeNotificationBannerObject (localization.Text("CODE.Facebook.LoggedOut.Text"));
		}
        // Clearing OnLoggedInCalled and the static profile lets the next login, maybe of another
        // user, run its setup and fetch its own player data again.
        IsLoggedToFacebook.Value=false;
		profile = null;

		//Reset the logged in callback
		OnLoggedInCalled = false;
	}

	//When the user tries to log in finish the callback and fire off the rest of the login code
	//NOTE: This is called AFTER Init is called.
	void LoginCallback(IResult result)
	{
		if (FB.IsLoggedIn) {
            IsLoggedToFacebook.Value = true;
			OnLoggedIn ();
		} else {
            // Cancelled and failed logins both end here.
            IsLoggedToFacebook.Value = false;
		}
	}

	//This is called either when a login happens callBack or a FB.init happens callback
	void OnLoggedIn()
	{
		//Load the profile and friends and stop them from being called multiple times
		if (!OnLoggedInCalled) {
			//if the player has friend farmers on a plot and the current login id does not match the id on the player file then clear out the friend farmers
			//This is clears out the friend farmers between users and user migration
			if (game.Player.FBId != AccessToken.CurrentAccessToken.UserId) {
				// When the user changes, helpers are removed from every plot's state and from the
				// player, the pay-day timer is set to -1 and its button is hidden. A player with
				// no helpers only gets the new id.
				if (game.Player.FriendFarmers.Count > 0) {
					foreach (KeyValuePair<string, GameObject> i in game.Plots)
					{
						PlotManager pm = i.Value.GetComponent<PlotManager>(); 
						pm.State.FriendFarmers.Clear ();
					}

					game.Player.FriendFarmers.Clear ();
					game.Player.PayDayTimer.Value = -1f;
					game.UI.PayDayButton.SetActive (false);
				}

				// The id is stored in every case, so a later login by the same user skips this
				// block.
				game.Player.FBId = AccessToken.CurrentAccessToken.UserId;
			}

			// When offline, this waits for the first true connectivity value, requests once, and
			// drops the subscription.
			if(game.InternetConnectionAvailable.Value)
			{
				RequestPlayersFBData();
			}
			else
			{
				game.InternetConnectionAvailable
					.Where(available=>available)
					.Take(1)
					.Subscribe(_=>RequestPlayersFBData())
					.AddTo(root);
			}

			// Set while the request may still be pending, so later init or login callbacks do
			// nothing.
			OnLoggedInCalled = true;
		}
	}

	void RequestPlayersFBData()
	{
		// Sends nothing while a request is in flight or once a profile has been parsed.
		if(!m_requestingPlayerData && profile == null)
		{
			m_requestingPlayerData = true;
			// The data response goes to APICallback; the picture follows a separate path that ends
			// in ProfilePictureCallback and does not touch m_requestingPlayerData.
			FB.API(meQueryString, HttpMethod.GET, APICallback);
			LoadPictureAPI(FacebookUtil.GetPictureURL("me", 128, 128));
		}
	}

	//Send an app invite
	public void SendAppInvite()
	{
        FBAppInviteAttempt.Value="FB_AppInvite";

		// Progress is written under the "fb_app_invite" tag before the SDK dialog opens.
		saveLoad.Save (game.Player, "fb_app_invite", "saveGame.idl");
		FB.Mobile.AppInvite (
			new Uri("https://fb.me/YOUR_APP_LINK_ID"),
			new Uri("http://www.studio.example/app_invite_preview.png"),
			HandleResult);
	}

	//When app invite is complete set the result
	protected void HandleResult(IResult result)
	{
		// A null result returns before FBAppInviteCallback is set, so its observers see no change.
		if (result == null)
		{
			LastResponse = "Null Response";
			return;
		}

		// Checks run in order: error, then cancel, then a non-empty raw result. A cancelled result
		// that carries raw text yields "Cancelled Response:..." and sets no success value.
		if (!String.IsNullOrEmpty(result.Error))
		{
			LastResponse = "Error Response:" + result.Error;
		}
		else if (result.Cancelled)
		{
			LastResponse = "Cancelled Response:" + result.RawResult;
		}
		else if (!String.IsNullOrEmpty(result.RawResult))
		{
			LastResponse = "Success Response:" + result.RawResult;
            FBAppInviteSuccess.Value=LastResponse;
		}
		else
		{
			LastResponse = "Empty Response\n";
		}

        FBAppInviteCallback.Value=LastResponse;
	}

	//Get all players playing the f2p farmers game that the logged in user has on the friend list
	public List<object> GetFriendsPlayingGame()
	{
		// Returns the shared static list itself, which is null before the first /me response.
		return friends;
	}

	//Called from the plot button on the tractor page and farmers dialog
	public void onAddFriendFarmerClicked(PlotManager pm) {

		//Disable frined farmer button if net connection is not avilable
		if(game.InternetConnectionAvailable.Value && profile != null)
		{
			//Save the file in case they got the request popup
			saveLoad.Save (game.Player, "fb_add_friend", "saveGame.idl");
			// Both the message and the title take the localized plot name as an argument.
			string message = localization.Text("CODE.Facebook.AddedFarmerForPlot.Text", localization.Text(pm.Data.NameKey()));
			string title = localization.Text("CODE.Facebook.SelectFarmersForPlot.Text", localization.Text(pm.Data.NameKey()));
			CallAppRequestAsFriendSelector (message, title, pm);

            FBAppInviteAttempt.Value="FB_Request";
		} else {
            // Shown when offline or when the player's profile has not loaded yet.
            UIm.MakeNotificationBannerObject (localization.Text("Main.notification.friendFarmerAdded.Failed.Text"));
		}
	}

	//API callback
	void APICallback(IResult result)
	{
		//Handle errors
		if (result.Error != null) {
			//Save that the request was not performed
            m_requestingPlayerData = false;

			//Attempt the graphpath request again after a period of time
			Observable.Timer (TimeSpan.FromSeconds(30)).Take(1)
				.Subscribe(_=>RequestPlayersFBData())
				.AddTo(root);
			// The flag is cleared and profile is still null, so the retry scheduled for 30 seconds
			// passes RequestPlayersFBData's guard; a failing call repeats every 30 seconds.
			return;
		}

		//Load profile and friends
		profile = FacebookUtil.DeserializeJSONProfile(result.RawResult);
		// Profile and friends are parsed from the same raw JSON.
		friends = FacebookUtil.DeserializeJSONFriends(result.RawResult);

		// Stored helpers whose id appears in the friend list are marked Playing; helpers not found
		// keep their saved value.
		foreach (object obj in friends)
		{
			Dictionary<string, object> entry = (Dictionary<string, object>) obj;

			//If the friend farmers has a friend that is playing the game then set the bool on the friend to true
			if (entry.ContainsKey("id") && game.Player.FriendFarmers.ContainsKey ((string)entry ["id"])) {
				FriendFarmer f = game.Player.FriendFarmers [(string)entry ["id"]];
				f.Playing = true;
			}
		}

        m_requestingPlayerData = false;

	}

	//Start the friend selector in app request
	private void CallAppRequestAsFriendSelector(
		string message,
		string title,
		PlotManager pm)
	{
		FriendSelectorExcludeIds = string.Empty;
		// A plot with helpers "11" and "22" gives "11,22,", which Split turns into "11", "22" and
		// an empty entry.
		foreach (string id in pm.State.FriendFarmers)
		{
			FriendSelectorExcludeIds = FriendSelectorExcludeIds + id + ",";
		}
		FB.AppRequest(
			message: message,
			to: null,
			filters: null,
			excludeIds: (string.IsNullOrEmpty(FriendSelectorExcludeIds)) ? null : FriendSelectorExcludeIds.Split(','),
			maxRecipients: 0,
			objectId: null,
			title: title,
			callback: (IAppRequestResult result) => {appRequestCallback(result, pm);});
	}

	//Do the app request
	private void CallAppRequestAsDirectRequest(
		string to,
		string message,
		string title)
	{
		// Only the empty string is rejected; "1,2" sends the request to two recipients.
		if (to == string.Empty)
		{
			throw new ArgumentException("\"To Comma Ids\" must be specificed", "to");
		}


		FB.AppRequest(
			message: message,
			to: to.Split(','),
			filters: null,
			excludeIds: null,
			maxRecipients: null,
			objectId: string.Empty,
			title: title,
			callback: Callback);
	}

	protected void Callback(IResult result)
	{
		// The texture is cleared first, so it holds a value only when the texture branch matches.
		lastResponseTexture = null;

		// Some platforms return the empty string instead of null.
		if (!string.IsNullOrEmpty(result.Error))
		{
			lastResponse = "Error Response:\n" + result.Error;
		}
		else if (!string.IsNullOrEmpty(result.RawResult))
		{
			lastResponse = "Success Response:\n" + result.RawResult;
		}
		else if (result.ResultDictionary.ContainsKey("Texture"))
		{
			lastResponseTexture = result.ResultDictionary ["Texture"] as Texture2D;
			lastResponse = "Success Response: texture\n";
		}
		else
		{
			lastResponse = "Empty Response\n";
		}
	}

	private void appRequestCallback (IResult result, PlotManager pm)
	{
		// Null results, cancellations and results without a "request" key change nothing.
		if (result != null) {

			//If the user has cancelled then return
			if (result.ResultDictionary.ContainsKey ("cancelled"))
				return;

			//Once an app request is sent from the UI the direct request defaults to the invite window
			if (result.ResultDictionary.ContainsKey ("request")) {

				//Get all of the friend IDs
				var selectedFriendIDs = GetFriendIDs (result);

				//For each seleceted friend either load in the profile or tell the player that the farmer was already added
				int addedCount = 0;
				// addedCount, the number shown in the banner, counts the friends fetched or added, not
				// those skipped at the plot's limit.
				for(int i = 0; selectedFriendIDs.Count > i; i++)
				{
					var id = selectedFriendIDs[i];

					// An unknown friend is fetched in the background and reaches
					// game.AddFriendFarmer later. A known friend is added to this plot directly if
					// the plot is below MaxFriendFarmersPerPlot, and is otherwise skipped.
					if(!game.Player.FriendFarmers.ContainsKey(id))
					{
						LoadFriendFarmerAPI(id, pm);
						addedCount++;
					}
					else if(pm.State.FriendFarmers.Count < game.settings.MaxFriendFarmersPerPlot)
					{
						pm.State.FriendFarmers.Add(id);
						addedCount++;
					}
				}
				if(addedCount > 0)
				{
					var message = localization.Text("Main.notification.friendFarmerAdded.Text", addedCount, localization.Text(pm.Data.NameKey()));
					game.UI.MakeNotificationBannerObject(message);
				}
			}
		}
	}

	//Get a list of all of the people that were clicked on
	private List<string> GetFriendIDs(IResult result)
	{
		var selectedFriendIDs = new List<String>();
		// Without a "to" key the list stays empty, so the loop does not run and no banner appears.
		if (result.ResultDictionary.ContainsKey ("to")) {
			selectedFriendIDs = result.ResultDictionary
				["to"]
					.ToString ()
					.Split (',')
					.ToList ();
		}
		return selectedFriendIDs;
	}

	//Load in someones profile info
	private void LoadFriendFarmerAPI(string id, PlotManager pm)
	{
		string friendSquery = "/v2.4/" + id + "?fields=id,first_name";
		FB.API(friendSquery, HttpMethod.GET, delegate(IGraphResult result)
		{
			//Handle errors
			if (result.Error!=null) {
				// On an error the friend is dropped with no retry and nothing is added.
				return;
			}

			// Name stays empty if first_name is missing. Playing is decided later, against the
			// friend list, in FriendPictureCallback.
			var f = new FriendFarmer(id, string.Empty ,false);
			// This local shadows the static profile field, which is left untouched.
			var profile = Json.Deserialize(result.RawResult) as Dictionary<string, object>;
			object firstName;
			if(profile.TryGetValue("first_name", out firstName))
			{
				f.Name = (string)firstName;
			}

			//Load in the profile picture of the plot
			LoadFriendFarmerPictureAPI(f, pm);
		});
	}

	//Load in the farmers picture
	private void LoadFriendFarmerPictureAPI(FriendFarmer f, PlotManager pm)
	{
		FB.API (
			query: FacebookUtil.GetPictureURL (f.Id, 120, 120),
			method: HttpMethod.GET,
			callback: delegate(IGraphResult result) {


				//Handle errors
				if (result.Error != null) {
					// A Graph error stops the chain, so the friend is never added.
					return;
				}

				string url = FacebookUtil.DeserializePictureURLString (result.RawResult);

				// A failed download passes null to FriendPictureCallback, which requests the
				// picture again.
				ObservableWWW.GetWWW(url)
					.Subscribe(x=>FriendPictureCallback(f, x.texture, pm), ex=> FriendPictureCallback(f, null, pm));

			});
	}

	//If the callback is successfull then save the friend encounter and call back on the plotmanager that the friend farmer was added
	private void FriendPictureCallback(FriendFarmer f, Texture texture, PlotManager pm)
	{
		if (texture == null) {
			// The whole picture query is sent again, with no limit on attempts.
			LoadFriendFarmerPictureAPI (f, pm);
		} else {

            f.ProfilePicture=texture as Texture2D;

			//check if the friend has played the game and set that in the frien farmer data
			foreach (object obj in friends)
			{
				Dictionary<string, object> entry = (Dictionary<string, object>) obj;
                // Marks the helper as Playing when the friend list contains its id.
                if (entry.ContainsKey("id") && (string)entry["id"] == f.Id)
                {
                    f.Playing = true;
                }
            }
            // The helper is handed to the game only after its picture has loaded.
            game.AddFriendFarmer(f, pm);
		}
	}

	//Load in the profile pic of the logged in user
	private void ProfilePictureCallback(Texture texture)
	{
		//Repeat if it fails
		if (texture == null) {
            // A failed download repeats the full Graph query for the player's picture.
            LoadPictureAPI(FacebookUtil.GetPictureURL("me", 128, 128));
		} else {

            // The sprite covers the whole texture, with its pivot at the centre.
            ProfilePic = Sprite.Create(texture as Texture2D, new Rect (0, 0, texture.width, texture.height),new Vector2(0.5f, 0.5f));

            // The sprite is passed as the formatting argument of the logged-in text.
            UIm.MakeNotificationBannerObject(localization.Text("CODE.Facebook.LoggedIn.Text", ProfilePic));

			m_debugMenu.ProfilePic.sprite=ProfilePic;

		}
	}

	//Load in a picture from a url
	private void LoadPictureAPI(string url)
	{
		FB.API (query: url, method: HttpMethod.GET, callback: delegate(IGraphResult result) {
			//Handle errors
			if (result.Error != null) {
				return;
			}

			// The Graph response carries the download URL, which is then fetched with
			// ObservableWWW.
			string url_string = FacebookUtil.DeserializePictureURLString (result.RawResult);

			ObservableWWW.GetWWW(url_string)
				.Subscribe(x=>ProfilePictureCallback(x.texture), ex=> ProfilePictureCallback(null));
		});
	}

    //Challenge brag button used as a reference
    public void onBragClicked()
    {
        var caption = "Test caption";
        var pictureURL = new Uri("http://www.images.example/wp-content/uploads/2013/05/farmer_blow.jpg");
        var body = "Checkout my Boots greatness!";
        // The link embeds the app id and the user id, or "guest" when no session exists.
        var link = new Uri("http://apps.facebook.com/"+FB.AppId+"/?challenge_brag=" + (FB.IsLoggedIn ? AccessToken.CurrentAccessToken.UserId : "guest"));

        // The callback is null, so the share outcome is not handled.
        FB.ShareLink (
            contentURL: link,
            contentTitle: caption,
            contentDescription: body,
            photoURL: pictureURL,
            callback: null);
    }

}
