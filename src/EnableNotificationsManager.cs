/*
 * Shows prompts asking the player to enable notifications: a harvest prompt visible until a
 * decision is recorded, a popup when the unlocked plot count reaches four on a suitable harvest
 * count, and a popup after a cloud ad is watched. Init sets up these reactive subscriptions, each
 * tied to this component's lifetime. When either scrollbar is pushed to its end, permission is
 * requested, the decision is stored and the menus are closed.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx.Triggers;
using UniRx;
using Zenject;
using System.Linq;

public class EnableNotificationsManager : MonoBehaviour
{
    [Inject] GameService game;
    [Inject] NotificationService NotifService;
    [Inject] AdService Ads;

    public GameObject AskForNotificationsPopup;
    public GameObject AskForNotificationsOnHarvest;


    public Text CloudWatchedText;
    public GameObject RainAdNotifyMeText;
    public GameObject RainAdWatchedPopup;
    public GameObject RainAdWatchedSlider;
    public GameObject RainAdWatchedAcceptButton;
    public GameObject AskForNotifcationsPopupSlider;

    Scrollbar m_RainScrollbar;
    Scrollbar m_PopupScrollbar;

    /// <summary>
    /// Zenject runs this after injection, so the injected services are already set when the
    /// subscriptions read them.
    /// </summary>
    [PostInject]
    void Init()
    {
        m_RainScrollbar = RainAdWatchedSlider.GetComponent<Scrollbar>();
        m_PopupScrollbar = AskForNotifcationsPopupSlider.GetComponent<Scrollbar>();

        {
            game.Player.NotificationDecision.Subscribe(nd => AskForNotificationsOnHarvest.SetActive(!nd)).AddTo(this);
            // Skips the current count and reacts only to later changes, and only when the count
            // becomes exactly 4, the harvest count fits and no decision has been made yet.
            game.UnlockedPlots.ObserveCountChanged(notifyCurrentCount: false)
                .Where(count => count == 4)
                .Where(_ => HarvestNumberGoodForAskingForNotifications())
                .Where(_ => !game.Player.NotificationDecision.Value)
                .Subscribe(_ => ShowEnableNotificationsPopUp())
                .AddTo(this);

            game.Player.NotificationDecision.Subscribe(nd => AskForNotificationsOnHarvest.SetActive(!nd)).AddTo(this);
        }

        Ads.AdsWatched.Where(adWatched => adWatched.placement == AdPlacement.cloud).Subscribe(_ => RainAdWatched()).AddTo(this);
        

        game.Player.NotificationDecision.Subscribe(d => SetupAcceptButtonOrSlider(d)).AddTo(this);
    }

    /// <summary>
    /// With zero harvests this behaves as if the player had already been asked: the notify text is
    /// hidden and the accept button is shown.
    /// </summary>
    void SetupAcceptButtonOrSlider(bool asked)
    {
        if (game.Player.HarvestsDone.Value == 0)
            asked = true;

        RainAdNotifyMeText.SetActive(!asked);
        RainAdWatchedAcceptButton.SetActive(asked);
    }

    public void RainAdWatched()
    {
        game.UI.OpenMenu(RainAdWatchedPopup);
    }

    public void SliderMoved()
    {
        // Either slider pushed fully to 1 counts as consent.
        if (m_RainScrollbar.value == 1 || m_PopupScrollbar.value == 1)
        {
            AskForPermission();
            game.UI.closeMenus("RequestForPermission");
        }
    }

    bool HarvestNumberGoodForAskingForNotifications()
    {
        // True for harvest counts 2, 7, 12 and so on; for example 7 gives (7 - 2) % 5 = 0, while 0
        // and 1 give -2 and -1, so they are false.
        return (game.Player.HarvestsDone.Value - 2) % 5 == 0;
    }

    public void ShowEnableNotificationsPopUp()
    {
        game.UI.OpenMenu(AskForNotificationsPopup);
    }

    public void AskForPermission()
    {
        NotifService.RequestPermissionForNotifications();
        // Setting this value reaches the subscribers in Init, which hide the harvest prompt and
        // switch the rain-ad popup to its accept button.
        game.Player.NotificationDecision.Value = true;
    }

    public void NeedsImprovement()
    {
        game.Player.ReviewState.Value = PlayerData.ReviewStates.NeedsImprovement;
    }
}
