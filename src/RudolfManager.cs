/*
 * Runs the seasonal gift campaign: it loads campaign rows and counts a cooldown down once per
 * second in the player's timer. When the timer is zero and a session start allows it, it gives one
 * card piece for the current campaign's plot. Availability is derived from the timer reaching
 * zero, and giving a piece resets the timer to the campaign cooldown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;

public class RudolfManager : MonoBehaviour {

    [Inject]
    private GameService game;
    [Inject]
    private GachaService gacha;
    [Inject]
    private SessionStartService sessionStart;
    [Inject]
    private LocalizationService localization;

    public Text RudolfTimerText;
    public GameObject RudolfAvailText;
    public Text GachaGiftTopicText;
    public ReactiveProperty<bool> NextPieceAvailable = new ReactiveProperty<bool>();
    public List<GiftBoxCampaignData> CampaignData = new List<GiftBoxCampaignData>();

    private List<GiftBoxCampaignData> parseCampaignData() {
        // Columns: plot name, start date, end spec, cooldown hours, highest card level,
        // localization key; the header row is skipped.
        IEnumerable<string[]> tsv = TSVParser.parser.parseResource("gachagifts").Skip(1);

        List<GiftBoxCampaignData> gbcds = new List<GiftBoxCampaignData>();
        // ToList runs inside the try, so an exception from any row leaves the whole list empty.
        try {
            gbcds = tsv.Select(line => new GiftBoxCampaignData(
                    line[0],
                    GiftBoxCampaignData.toCardLevel( line[4] ),
                    GiftBoxCampaignData.parseDateTime( line[1] ),
                    GiftBoxCampaignData.parseEndDate( line[1], line[2] ),
                    GiftBoxCampaignData.parseCooldown( line[3] ),
                    line[5]
                )
            ).ToList();
        }
        catch( Exception e ) {
            this.debug("Error while parsing GiftBoxCampaignData. " + e.Message);
        }

        return gbcds;
    }

    void Start() {

        CampaignData = parseCampaignData();

        // The filter reads the NextPieceAvailable field on each tick, so it sees the derived
        // property assigned below. The countdown stops at 0.
        Observable.Interval(System.TimeSpan.FromSeconds(1))
        .Where(_ => !NextPieceAvailable.Value)
        .Select(_ => Mathf.Max(0, game.Player.RudolfTimer.Value - 1))
        .Subscribe(t => game.Player.RudolfTimer.Value = t)
        .AddTo(this);

        NextPieceAvailable = game.Player.RudolfTimer.Select(timer => timer == 0).DistinctUntilChanged().ToReactiveProperty().AddTo(this);
        // Gifts are checked only when MostPlotsUnlocked is at least 9.
        sessionStart.CanGiveGachaGift
        .Where(_ => NextPieceAvailable.Value)
        .Where(_ => game.Player.MostPlotsUnlocked.Value >= 9)
        .Subscribe(_ => CheckForNewPiece()).AddTo(this);

        game.Player.RudolfTimer.Select(timer => game.UI.formatSeconds(timer)).DistinctUntilChanged().SubscribeToText(RudolfTimerText).AddTo(this);

        NextPieceAvailable.Subscribe(avail => RudolfTimerText.gameObject.SetActive(!avail) ).AddTo(this);
        NextPieceAvailable.Subscribe(avail => RudolfAvailText.SetActive(!avail)).AddTo(this);

        // Caps a saved timer at the current cooldown: 90000 seconds left against an 86400 second
        // cooldown becomes 86400.
        ClampTimerVsCurrentCampaign();
    }

    /// <summary>
    /// With no current campaign, or a card already above the campaign's highest level, it returns
    /// without touching the timer, so the next signal retries. If the plot has no card, no piece is
    /// given but the cooldown still restarts.
    /// </summary>
    public void CheckForNewPiece() {

        Debug.Log("Checking for new gift campaign piece.");
        GiftBoxCampaignData gbcd = GetCurrentCampaign();

        if (gbcd == null) {
            return;
        }

        CardData cd = GetCardDataForPlot(gbcd.PlotName);
        if (cd != null) { 
            if (cd.CardLevels.Value > gbcd.HighestCardLevelToGive) {
                return;
            }

            SetGachaGiftTopicText(gbcd.LocalizationKey);

            GiveNextPiece(cd);
        }

        game.Player.RudolfTimer.Value = gbcd.Cooldown;
        // Set directly so availability flips at once.
        NextPieceAvailable.Value = false;
    }

    CardData GetCardDataForPlot(string plotName) {
        CardData cardDataToReturn = null;
        foreach(CardData cd in game.Player.CardDatas) {
            if (cd.IngredientName == plotName) {
                cardDataToReturn = cd;
                break;
            }
        }

        return cardDataToReturn;
    }

    void ClampTimerVsCurrentCampaign() {
        GiftBoxCampaignData gbcd = GetCurrentCampaign();

        if (gbcd != null) {
            game.Player.RudolfTimer.Value = Mathf.Min(game.Player.RudolfTimer.Value, gbcd.Cooldown);
        }
    }

    GiftBoxCampaignData GetCurrentCampaign() {
        GiftBoxCampaignData gbcdToReturn = null;
        DateTime now = UnbiasedTime.Instance.Now();
        
        // Debug builds take the first campaign regardless of dates. Otherwise the first row whose
        // inclusive range contains now wins, so overlapping rows resolve by order.
        foreach (GiftBoxCampaignData gbcd in CampaignData) {
            if (game.settings.DebugBuild) {
                gbcdToReturn = gbcd;
                break;
            }

            if (gbcd.CampaignStart <= now && now <= gbcd.CampaignEnd) {
                gbcdToReturn = gbcd;
                break;
            }
        }

        return gbcdToReturn;
    }

    void GiveNextPiece(CardData cd) {
        int unlockPos = 0;

        // Picks the lowest grid position not yet unlocked for the card's current level; if all are
        // unlocked, the position stays 0.
        for (int i = 0; i < gacha.cardGridMaxAmount(cd.CardLevels.Value); ++i) {
            if (!cd.UnlockedPieces.Contains(i)) {
                unlockPos = i;
                break;
            }
        }

        // The unlocked list is copied, so it records the state before this piece.
        gacha.UnlockedPieces.Value = new UnlockPiece() {
            IngredientName = cd.IngredientName,
            PreviousLevel = cd.CardLevels.Value,
            PreviousPlatinumLevel = cd.PlatinumLevels.Value,
            PreviouslyUnlocked = new List<int>(cd.UnlockedPieces),
            Position = unlockPos, 
            FromSeasonalGift = true };
    }

    void SetGachaGiftTopicText(string locKey) {

        // Cleared first so a failed lookup leaves empty text, not a previous campaign's topic.
        GachaGiftTopicText.text = string.Empty;
        try {
            GachaGiftTopicText.text = (localization.Text(locKey));
        }
        catch( Exception e ) {
            this.debug("Failed to use lockey " + locKey + " for GachaGiftTopicText. " + e.Message);
        }
    }
}
