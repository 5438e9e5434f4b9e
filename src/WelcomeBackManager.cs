/*
 * Shows the offline-earnings popup when session start asks for it, and displays the sum of every
 * plot's uncollected profit. Watching the welcome ad triggers RollEarnings, after which Update
 * counts the displayed value up toward a multiplied target. While the roll value is zero or less,
 * the text falls back to the live total. Ad availability swaps the double button for the plain
 * close button.
 */
using System.Linq;
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Big;

public class WelcomeBackManager : MonoBehaviour
{
    [Inject] GameService game;
    [Inject] AdService Ads;
    [Inject] LocalizationService localization;
    [Inject] FrequencyCaps AdCaps;
    [Inject] SessionStartService sessionStart;

    public GameObject WelcomeBackPopup;

    public Text GoldEarnedText;

    /// <summary>
    /// Roll state: a non-positive m_profitRollValue means no roll is running and the text shows
    /// m_notCollected.
    /// </summary>
    private bool m_rollText = false;

    private Big.BigDouble m_textRollSpeed = 1;

    private ReactiveProperty<BigDouble> m_profitRollValue;
    private Big.BigDouble m_maxProfitRollValue = 0L;

    public GameObject DoubleButton;
    public GameObject FarmAwayButton;

    public HarvestManager m_HM;

    ReactiveProperty<bool> DailyAdReady;
    private ReactiveProperty<Big.BigDouble> m_notCollected;

    void Start()
    {
        Ads.AdsWatched.Where(adWatched => adWatched.placement == AdPlacement.welcome)
          .Subscribe(_ => DoubleEarningsAdWatched()).AddTo(this);

        // True only while an ad is ready and frequency capping still allows the welcome placement.
        DailyAdReady = Ads.AdReady.CombineLatest(AdCaps.placementEnabledByCapping(AdPlacement.welcome), (l, r) => l && r).ToReactiveProperty();

        // CombineLatest emits only after every plot's profit stream has produced a value, then
        // re-sums on any change.
        this.m_notCollected = game.PlotManagers().Select(pm => pm.accumulatedProfit)
            .CombineLatest(vals => vals.Aggregate(new BigDouble(0.0), (a, b) => a + b))
            .ToReactiveProperty();

        m_profitRollValue = new ReactiveProperty<BigDouble>(0);

        // DistinctUntilChanged makes Switch resubscribe only when the display flips between the
        // live total and the rolling value.
        m_profitRollValue
            .Select(r => r <= 0)
            .DistinctUntilChanged()
            .Select<bool, IObservable<BigDouble>>(regular => regular ? m_notCollected : m_profitRollValue)
            .Switch()
            .Select(value => BigString.ToString(value, 2))
            .SubscribeToText(GoldEarnedText)
            .AddTo(this);
        
        sessionStart.ShowWelcomeBack
            .Where(show => show)
            .Subscribe(_ => ShowWelcomePopUp())
            .AddTo(this);

        sessionStart.ShowPayday
            .Where(show => show)
            .Subscribe(_ => ShowPaydayPopup())
            .AddTo(this);

        DailyAdReady
            .Subscribe(showAd =>
            {
                DoubleButton.SetActive(showAd);
                FarmAwayButton.SetActive(!showAd);
            })
            .AddTo(this);
    }

    void Update()
    {

        if (m_rollText)
        {
            // The value counts up at m_textRollSpeed per second, and on reaching the target it
            // returns to 0, which switches the text back to the live total.
            m_profitRollValue.Value += m_textRollSpeed * Time.deltaTime;
            if (m_profitRollValue.Value >= m_maxProfitRollValue)
            {
                m_rollText = false;
                m_profitRollValue.Value = 0;
            }
        }
    }

    public void DoubleButtonClicked()
    {
        Ads.ShowAd(AdPlacement.welcome);
    }


    public void FarmAwayButtonClicked()
    {
        game.UI.CloseWelcomeBackPopup("FarmAwayButton");
        m_rollText = false;
        m_profitRollValue.Value = 0;
    }


    public void DoubleEarningsAdWatched()
    {
        RollEarnings(2f);
        // The crop on every unlocked plot is doubled separately from the displayed roll.
        game.UnlockedPlots.ToList().ForEach(pm =>
        {
            pm.State.AccumulatedCrop.Value = pm.State.AccumulatedCrop.Value * 2f;
        });
    }

    /// <summary>
    /// Example: 100 uncollected with multiplier 2 gives a target of 200 and a speed of 200/4 = 50
    /// per second, so the count-up takes 2 s. With multiplier 1 the target equals the start, and
    /// the roll ends on the next frame.
    /// </summary>
    public void RollEarnings(float multiplier = 1f)
    {
        m_profitRollValue.Value = m_notCollected.Value;
        m_maxProfitRollValue = multiplier * m_profitRollValue.Value;

        m_textRollSpeed = m_maxProfitRollValue / (2 * multiplier);
        m_rollText = true;
    }

    private void ShowWelcomePopUp()
    {
        Debug.Log("Showing welcomeback popup");
        game.UI.OpenWelcomeBackPopUp();
    }

    private void ShowPaydayPopup()
    {
        Debug.Log("Pay day timer went to zero while being away.");

        game.UI.OpenPayDayImminentMenuFromStartUp();
    }

}
