using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class DebugMenuManager : MonoBehaviour 
{
	[Inject]
	private GameService game;
	
	[Inject]
	private SaveLoad m_IO;

	[Inject]
	private AchievementService achis;

	[Inject]
	private AdService Ads;
	
	public Image ProfilePic;
	public InputField ManualSaveText;
	public Toggle AlwaysGiveUniqueToggle;
	public Toggle SkipGachaSequenceToggle;
	public Dropdown LanguageDropdown;
	
	/**
	 * Initializes the dialog state from the global configuration
	 */
	private void Start ()
	{
		int langIdx = game.Player.Language == null || game.Player.Language == string.Empty ? LanguageDropdown.options.Count-1 : LanguageDropdown.options.FindIndex( od => od.text == game.Player.Language);
		LanguageDropdown.value = langIdx;
		SkipGachaSequenceToggle.isOn = game.settings.SkipGachaBoxSequence;
		AlwaysGiveUniqueToggle.isOn = game.settings.GachaAlwaysFits;
	}
	
	/**
	 * Delegates language changes selected in the dialog-UI to the private method
	 */
	public void LanguageDropDownChanged ()
	{
		string language = LanguageDropdown.captionText.text == "Default" ? null : LanguageDropdown.captionText.text;
		ChangeLanguage( language);
	}
	
	/** Add 890 times money */
	public void debugAddMoney ()
	{
		game.GainFunds (game.Player.Money.Value * 890, GameService.CurrencyType.coin, "not specified", "not specified");
	}
	
	/** Add some gems */
	public void debugAddGems ()
	{
		game.GainFunds( new Big.BigDouble(150), GameService.CurrencyType.gem, "Cheat", "Debug Menu");
	}
	
	/** Add three times current seeds, but at least ten or starts with ten */
	public void debugAddSeeds ()
	{
		game.Player.PrestigePoints.Value = Big.BigDouble.Max ( 10, game.Player.PrestigePoints.Value * 3);
	}
	
	/** Grants 50 gacha boxes */
	public void debugAddBoxes ()
	{
		game.Player.UnopenedNormalGachaBoxes.Value += 50;
	}
	
	/** How about some abbreviated offline-progress */
	public void debugAdd30s () {
		game.AdvancePlots( 30, 0);
	}
	
	public void debugAdd2h () {
		game.AdvancePlots( 2*3600, 0);
	}
	
	public void debugAdd1w () {
		game.AdvancePlots( 7*24*3600, 0);
	}
	
	/** Easy way to get all default values and poke around simply attaching this dialog */
	public void ResetSave ()
	{
		m_IO.ResetSave();
		SceneManager.LoadLevel ("Main");
	}
	
	public void ChangeLanguage (string lang)
	{
		if( lang != game.Player.Language) 
		{
			game.Player.Language = lang;
			Save ();
			SceneManager.LoadLevel ("Main");
		}
	}

	/** Copy variant in debug menu to Textarea and vice versa */
	public void ManualLoad ()
	{
		ManualSaveText.text = m_IO.PlayerToJSON( game.Player).ToString();
	}

	public void ManualSave ()
	{
		game.Player = m_IO.JSONToPlayer( JSONObject.Create (ManualSaveText.text));
		Save();
		SceneManager.LoadLevel ("Main");
	}

	/** 
	 * This is probably the only debug-menu command that should be left available in finished product
	 * The debug-build could be extended to set the save-file's directory in argument.txt instead to
	 * modify test-save-positions
	 */
	public void Save ()
	{
		m_IO.Save( game.Player, "debug", "saveGame.idl");
	}
	
	/** Toggles frame-counter top-left corner */
	public void toggleFPS ()
	{
		FPSGraphC fps = Camera.main.GetComponent<FPSGraphC>();
		fps.enabled = ! fps.enabled;
	}
	
	/** Determines whether the first box is opened by animation or by instant content reveal */
	public void toggleSkipGachaSequence ()
	{
		game.settings.SkipGachaBoxSequence = ! game.settings.SkipGachaBoxSequence;
		SkipGachaSequenceToggle.isOn = game.settings.SkipGachaBoxSequence;
	}
		
	/** Activates unique-mode in which the provided item is always of a kind that has not been seen previously */
	public void toggleAlwaysGiveUnique ()
	{
		game.settings.GachaAlwaysFits = ! game.settings.GachaAlwaysFits;
		AlwaysGiveUniqueToggle.isOn = game.settings.GachaAlwaysFits;
	}

	// Brings back all achievements to a default, undone state
	public void ResetAchis ()
	{
		achis.ResetAchievements();
	}
	
	int counter = 1234;
	public void DBGAddFriendFarmer() {
		counter++;
		FriendFarmer ff = new FriendFarmer(counter.ToString(), "Ärde " + counter, true);
		ff.ProfilePicture = new Texture2D(120, 120);
		game.AddFriendFarmer( ff, game.Plots["Carrots"].GetComponent<PlotManager>());
	}
}
