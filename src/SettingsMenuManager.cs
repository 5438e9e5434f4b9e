/*
 * Fills the settings labels and keeps the sound and music toggles in step with the player's
 * settings. A checked toggle means the sound is off. The achievement button text follows login
 * state, and the Facebook toggle logs in or out.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;

public class SettingsMenuManager : MonoBehaviour {

	public Text AchievementButtonText;
	public Toggle FacebookToggle;
	public Text IDText;
    public Toggle SoundToggle;
    public Toggle MusicToggle;
    public LocalizedText versionText;
	public GameObject GoogleAchiButton;
	public LocalizedText GoogleButtonText;
	public GameObject iOSAchiButton;

    [Inject]
    private GameService game;
	[Inject]
	private AchievementService achis;
	[Inject]
	private BaseData Data;
	[Inject]
	private FacebookService m_fs;

	void Start ()
	{
		IDText.text = "id:  " + Data.playerId;
        versionText.SetText (versionText.key, TrackedBundleVersion.Current.version);

		// The Google achievements button is shown and the iOS one hidden, whatever the platform.
		iOSAchiButton.SetActive(false);
		GoogleAchiButton.SetActive(true);
		achis.LoggedIn.Select(loggedIn => loggedIn ? "Main.Settings.Achievements.Text" : "Settings.Google.PlayButton")
			.Subscribe(key => GoogleButtonText.SetText(key))
			.AddTo(this);

        // The filter writes only when the toggle shows the same value as the setting, turning it
        // to the opposite; toggles that are already in step are left alone.
        game.Player.SoundsOn.Where(isOn => isOn == SoundToggle.isOn).Subscribe(isOn => SoundToggle.isOn = !isOn).AddTo(this);
        game.Player.MusicOn.Where(isOn => isOn == MusicToggle.isOn).Subscribe(isOn => MusicToggle.isOn = !isOn).AddTo(this);
	}

	public void OpenAchievementUI()
	{
		achis.ShowAchievementsUI ();
	}

	public void ToggleSounds ()
	{
        // Inverted mapping: a checked toggle stores SoundsOn as false.
        game.Player.SoundsOn.Value = !SoundToggle.isOn;
	}

	public void ToggleMusic ()
	{
        game.Player.MusicOn.Value = !MusicToggle.isOn;
	}

	public void ToggleFacebook ()
	{
		if(m_fs.IsLoggedToFacebook.Value == true)
		{
			m_fs.OnLogOut();
		}
		else
		{
			m_fs.LoginToFacebook("SettingsMenu");
		}
	}
}
