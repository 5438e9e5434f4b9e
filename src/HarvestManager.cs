/*
 * Runs the harvest event. It shows the harvest button once six plots are unlocked and starts
 * harvesting on every unlocked plot. When no plot is harvesting any more, it opens the end popup,
 * and claiming there plays the tractor exit and calls DoPrestige. The combined Harvesting flag,
 * the fix-harvest state and the ad-failure result are exposed as reactive properties.
 * ShowHarvestEndEventAfterLoad and HarvestEndAnimationEnd bring the tractor back with the end
 * animation and send it off 3 s later.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Big;
using Zenject;

//class for managing profits and harvest event
public class HarvestManager : MonoBehaviour
{
    [Inject]
    private GameService game;

    [Inject]
    private AdService ads;

    public UIManager UI;

    public enum HarvestAdFailedResult
    {
        NoInternet,
        NoInventory,
    };

    /// <summary>
    /// Built from a source that never emits, so it carries a value only once ViewToStart sets one.
    /// </summary>
    public ReactiveProperty<HarvestAdFailedResult> HarvestAdFailed = Observable.Never<HarvestAdFailedResult>().ToReactiveProperty();

    //menus and texts
    public GameObject HarvestMenuButton;
    public GameObject HarvestDoneMenu;
    public GameObject WatchToFixButton;
    public Text WatchToFixTimerText;
    public Text m_prestigeNextPointText;
    public Text m_prestigeNextPointText_Done;
    public GameObject StartHarvestButton;

    //ingame
    public Animator TractorAnimator;
    public Transform TractorKartPos;
    public GameObject HarvestParticles;

    public GameObject HarvestEndEventAnimation;

    public GameObject HarvestPostEvent;
    public GameObject HarvestEventCooldown;
    public GameObject HarvestEventTexts;

    private Animator m_harvestAnimator;

    public DynamicAudioSource m_backgroundAudio;
    public DynamicClip harvestAvailableClip;
    public DynamicClip harvestCompletedClip;
    public DynamicClip harvestTractorOut;

    /// <summary>
    /// Filled in Start from game.Plots; Harvesting combines their flags.
    /// </summary>
    private List<PlotManager> m_plotManagers = new List<PlotManager>();

    public ReactiveProperty<bool> Harvesting = new ReactiveProperty<bool>(false);
    public ReactiveProperty<bool> FixingHarvesting = new ReactiveProperty<bool>(false);
    public ReactiveProperty<bool> HarvestEventOnGoing = new ReactiveProperty<bool>(false);

    [PostInject]
    void Init()
    {
        // True while the player's fix timer is above zero; it replaces the field's default before
        // Start subscribes to it.
        FixingHarvesting = game.Player.FixHarvestTimer.Select(t => t > 0).ToReactiveProperty();
    }

    private void Start()
    {
        //find dynamic objects
        foreach (KeyValuePair<string, GameObject> pair in game.Plots)
        {
            m_plotManagers.Add(pair.Value.GetComponent<PlotManager>());
        }

        // True while at least one plot is harvesting; CombineLatest waits until every plot has
        // emitted once.
        Harvesting = m_plotManagers
            .Select(pm => pm.Harvesting.AsObservable())
            .CombineLatest()
            .Select(harvestings => harvestings.Aggregate(false, (a, b) => a || b))
            .ToReactiveProperty();

        // Skip(1) keeps the first value from opening the end popup; after that, each change to
        // false (the last plot finishing) starts it.
        Harvesting.Skip(1).Where(h => !h).Subscribe(h =>
        {
            StartCoroutine(ShowEndPopup());
        });

        Harvesting.Subscribe(h =>
        {
            HarvestPostEvent.SetActive(!h);
            HarvestEventCooldown.SetActive(h);
        }).AddTo(this);

        FixingHarvesting.Subscribe(fixing =>
        {
            WatchToFixButton.SetActive(fixing);
            StartHarvestButton.SetActive(!fixing);
        }).AddTo(this);

        //timer on watch to fix button
        Observable.EveryUpdate().Where(_ => FixingHarvesting.Value).Select(_ => Mathf.Max(0, game.Player.FixHarvestTimer.Value - Time.deltaTime)).Subscribe(t =>
        {
            // Counts the fix timer down by frame time, clamped at 0; at 0 FixingHarvesting turns
            // false and the countdown stops.
            game.Player.FixHarvestTimer.Value = t;
        }).AddTo(this);

        // DistinctUntilChanged sets the text only when the formatted time changes, not every
        // frame.
        game.Player.FixHarvestTimer
            .Select(timer => UI.formatSeconds(timer))
            .DistinctUntilChanged()
            .SubscribeToText(WatchToFixTimerText)
            .AddTo(this);

        // ObserveCountChanged(false) skips the current count, so only a change to exactly 6 plots
        // starts the 24-hour fix timer, and a game loaded with 6 plots doesn't restart it.
        game.UnlockedPlots.ObserveCountChanged(false).Where(count => count == 6).Subscribe(_ =>
        {
            StartFixingHarvest();
        }).AddTo(this);

        // Emits the current count at once; true when at least 6 plots are unlocked and the UI
        // allows the button.
        IObservable<bool> readyStream = game.UnlockedPlots.ObserveCountChanged(true).Select(count => count >= 6).CombineLatest(game.UI.ShowHarvestButton, (enoughPlots, show) => enoughPlots && show);

        //if it's the first time showing the harvest button - show the tractor easing down
        readyStream.Where(h => h).Take(1).Subscribe(_ => BringTractor()).AddTo(this);

        // The button follows the ready state 3 s later, after the tractor has been brought in on
        // the first true value.
        readyStream.Delay(TimeSpan.FromSeconds(3)).Subscribe(showButton => HarvestMenuButton.SetActive(showButton)).AddTo(this);

        game.NextHeritageObs().Select(prestigePoints => "+" + BigString.ToString(prestigePoints)).SubscribeToText(m_prestigeNextPointText).AddTo(this);

        game.NextHeritageObs().Select(prestigePoints => "+" + BigString.ToString(prestigePoints)).SubscribeToText(m_prestigeNextPointText_Done).AddTo(this);
    }

    public void StartFixingHarvest()
    {
        // 24 × 60 × 60 = 86400 seconds.
        game.Player.FixHarvestTimer.Value = 24 * 60 * 60;
    }

    //function for bringing the tractor onscreen
    public void BringTractor()
    {
        TractorAnimator.SetTrigger("harvestActivated");
        harvestAvailableClip.Play();
    }

    //start Harvest Event
    public void StartHarvestEvent()
    {
        //freak out everyting else
        HarvestEventOnGoing.Value = true;
        HarvestParticles.SetActive(true);
        UI.TogglePlots(false);
        UI.ToggleUI(false);
        // Hides the rain countdown only if it was showing.
        if (game.UI.RainCountdownHUD.gameObject.activeInHierarchy)
        {
            game.UI.RainCountdownHUD.gameObject.SetActive(false);
        }
        foreach (KeyValuePair<string, GameObject> plot in game.Plots)
        {
            PlotManager currentPlot = plot.Value.GetComponent<PlotManager>();
            // Locked plots are skipped; the event ends when every started plot stops harvesting,
            // through the Harvesting subscription in Start.
            if (!currentPlot.State.Locked.Value)
            {
                currentPlot.StartHarvest();
            }
        }

        HarvestEventTexts.SetActive(true);
        m_backgroundAudio.Play();
    }

    //show the popup for event end
    public IEnumerator ShowEndPopup()
    {
        HarvestEventTexts.SetActive(false);
        yield return new WaitForSeconds(1F);
        harvestCompletedClip.Play();
        HarvestDoneMenu.SetActive(true);
    }

    public void ClaimHarvestProfits()
    {
        HarvestDoneMenu.SetActive(false);
        StartCoroutine(EndHarvestEvent());
    }

    public IEnumerator EndHarvestEvent()
    {
        TractorAnimator.SetTrigger("Tractorfull");
        harvestTractorOut.Play();

        yield return new WaitForSeconds(1F);

        //turn off Harvest particles
        HarvestParticles.SetActive(false);
        m_backgroundAudio.fadeTo(0.0f, TimeSpan.FromSeconds(2));

        // Prestige runs after the 1 s wait, while the background audio is still fading out over 2
        // s.
        game.DoPrestige();
    }

    //show harvest end main UI after the tractor comes back
    public void ShowHarvestEndEventAfterLoad()
    {
        UI.ToggleButtons(false);
        TractorAnimator.SetTrigger("TractorSeedEntry");
        HarvestEventTexts.SetActive(true);
        HarvestEndEventAnimation.SetActive(true);
    }

    //restore the buttons after the end animation and send the tractor away
    public void HarvestEndAnimationEnd()
    {
        UI.ToggleButtons(true);
        StartCoroutine(HarvestEndWait());
    }

    //watch an ad to start the harvest
    public void ViewToStart()
    {
        // The order decides the result: a ready ad plays; otherwise missing internet is reported
        // before missing inventory.
        if (ads.AdReady.Value)
        {
            ads.ShowAd(AdPlacement.tractor);
        }
        else if (!game.InternetConnectionAvailable.Value)
        {
            game.UI.ShowAdNoInternetPopUp();
            HarvestAdFailed.Value = HarvestAdFailedResult.NoInternet;
        }
        else
        {
            game.UI.ShowAdNotAvailable();
            HarvestAdFailed.Value = HarvestAdFailedResult.NoInventory;
        }
    }

    //wait for tractor animation before giving feedback to the player
    private IEnumerator HarvestEndWait()
    {
        // Waits 3 s for the end animation before the tractor leaves and the harvest texts and
        // animation object are hidden.
        yield return new WaitForSeconds(3F);

        TractorAnimator.SetTrigger("TractorSeedExit");
        harvestTractorOut.Play();
        HarvestEventTexts.SetActive(false);
        HarvestEndEventAnimation.SetActive(false);
    }
}
