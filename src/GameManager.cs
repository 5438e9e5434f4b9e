/*
 * Scene entry component. On Start it sizes the camera to the screen, asks GameService to load and
 * shows any pending harvest-end event. On app pause it schedules local notifications and saves the
 * injected player; on resume it cancels them and loads again. The other public methods pass
 * prestige and ad requests on to the injected services.
 */
using Big;
using JetBrains.Annotations;
using P31;
using UnityEngine;
using UniRx;
using Zenject;

public class GameManager : MonoBehaviour
{
	[Inject]
	protected readonly GameInstantiator instantiator;

	[Inject]
	public GameService game;

	[Inject] private GameSettings settings;
	// IO class is where all references to plugins will occur, so organisation after loading/saving money/upgrades/etc
	[Inject] private SaveLoad m_IO;

	[Inject] private NotificationService notifications;
	[Inject] private AdService Ads;

	//main camera
	public GameObject m_camera;
	public HarvestManager HarvestManager;

	[Inject]
	public PlayerData Player;


	void Start()
	{
		Debuggable.debug(this, "Start");
		Application.targetFrameRate = 60;

		//camera adjustment to scale for wide/narrow screens
		var stdbounds = new Vector3(-4.0f, 0.0f, 4.0f);
		var padding = 0.45f;
		// The orthographic size grows as the screen gets narrower. The bounds vector has length
		// √32 ≈ 5.66, and 0.95 × 5.66 ≈ 5.37. On a 1080×1920 portrait screen (aspect 0.5625) this
		// gives ≈ 9.55.
		Camera.main.orthographicSize = (0.5f + padding) * stdbounds.magnitude / ((float) Screen.width / Screen.height);

		game.OnLoad();

		if (game.Player.ShowHarvestEndEvent)
		{
			// The flag is cleared and saved before the event is shown, so the stored save already
			// has it off.
			game.Player.ShowHarvestEndEvent = false;
			m_IO.Save(game.Player, "harvest_end", "saveGame.idl");
			HarvestManager.ShowHarvestEndEventAfterLoad();
		}
	}


	//We will auto save on pause, and reload on gain focus
	void OnApplicationPause(bool paused)
	{
		Debuggable.debug(this, "OnApplicationPause: " + paused);
		if (paused)
		{
			notifications.SetLocalNotifications();
			m_IO.Save(Player, "app_pause", "saveGame.idl");
		}
		else
		{
			//OnGainFocus
			notifications.CancelLocalNotifications();
			game.OnLoad();
		}
	}

	public void DoPrestige()
	{
		game.DoPrestige();
	}

	public void ShowSunAd()
	{
		Ads.ShowAd(AdPlacement.sun);
	}

	public void ShowCloudAd()
	{
		Ads.ShowAd(AdPlacement.cloud);
	}

	public void ShowTractorAd()
	{
		Ads.ShowAd(AdPlacement.tractor);
	}

	public void ShowPaydayAd()
	{
		Ads.ShowAd(AdPlacement.payday);
	}
}
