/*
 * Grants shoeboxes from coin and gem purchases, from random rolls on collection swipes, harvest
 * swipes and ad views, and plays the reveal of each puzzle piece that comes out of an opened box.
 * Every grant is written to NewGachaBoxes, and the subscribers set up in Start react to it by
 * type: they count normal boxes, show a banner and fly a pooled box sprite from the swiped plot to
 * the HUD. Start also ties the HUD and office widgets to the player's unlocked plot count,
 * unopened box count, money and collection level, with 9 unlocked plots as the switch to the
 * mastery views. Opening begins in OpenGachaBox, which hands off to the gacha service. Its
 * AddedPieces and DuplicatePieces streams then drive SetupPuzzlePieceForSequence, which shows the
 * card as it was, plays a sound after 1.5 seconds and shows the result after 5.8 seconds.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using UniRx;
using UnityEngine.UI;
using Zenject;
using System;
using Big;

public class GachaBoxManager : MonoBehaviour
{
    #region Reactive State and DI
    [Inject] GameInstantiator inst;
    [Inject] GameService game;
    [Inject] AdService ads;
    [Inject] GachaService gacha;
    [Inject] LocalizationService localization;

	/// <summary>
	/// Built from Observable.Never, so the property starts with no value and the Start subscribers
	/// only run once a grant assigns a BoxGained.
	/// </summary>
	public ReactiveProperty < BoxGained > NewGachaBoxes = Observable.Never < BoxGained >().ToReactiveProperty();
    private ReactiveProperty<int> AmountOfCurrentLevelPlots = new ReactiveProperty<int>();
    #endregion
    #region Component Properties
    [Header("Gacha Box Counter")]
	public Text UnopenedBoxesText;
    public Text UnopenedBoxesBeforeMasteryUnlockedText;
    public Text UnopenedBoxes_OfficeButtonText;

    [Header("Coins")]
	public Text NextCoinPurchasePriceText;
	public Selectable NextCoinPurchaseButton;

    [Header("Shoebox Counter")]
	public GameObject NoMoreBoxesButton;
	public GameObject BoxesToOpenButton;
	public GameObject BoxesToOpenBeforeMasteryUnlockedButton;
    public GameObject UnopenedBoxes_OfficeButton;
    public GameObject GachaOpenContainer;

    public GameObject MasteryContentPane;
    public GameObject MasteryUnlockPane;
    public GameObject BuyContentPane;
    public GameObject BuyUnlockPane;

    [Header("Piece Frames")]
	public GameObject FramePlatinum;
	public GameObject FrameGold;
	public GameObject FrameSilver;
	public GameObject FrameBronze;
	public GameObject FrameNormal;
	public Transform FrameTransform;
    #region Opening Sequence Components
    [Header("Opening Sequence")]
    public Transform PuzzleTransform;
	public GameObject CardPrefab;
	public GameObject PuzzleLevelUpEffect;
	public GameObject PuzzlePlotDiscoveredEffect;
	public GameObject PuzzleUnknownPieceDiscoveredEffect;
	public GameObject PuzzleKnownPieceDiscoveredEffect;
    public GameObject PuzzleDuplicatePieceDiscoveredEffect;
    public GameObject PuzzlePieceSequenceContinueButton;
    public GameObject PuzzleRudolfDecemberPieceEffect;
	public Text CropLevelUpText;
	public Text CropDiscoveredText;
	public Text CropPieceFoundText;
    #endregion
	/// <summary>
	/// Objects created for the current reveal; each new reveal destroys the previous card and frame
	/// before replacing them, and the crop picture is parented inside the frame.
	/// </summary>
	private GameObject m_currentPuzzleCard;
	private GameObject m_currentPieceFrame;
	private GameObject m_currentPlotPicture;

	public GameObject ShoeBoxAnim;
	public GameObject ShoeBoxSlerp;
	public Transform ShoeBoxTarget;
	public Animator ShoeboxHitAnimator;

	/// <summary>
	/// Two pools are used in turn: a box animation that appears over the swiped plot, and a
	/// collectable that then flies to the HUD.
	/// </summary>
	private PoolManager m_shoeBoxAnimPooler;
	private PoolManager m_shoeBoxCollectablePooler;
    /// <summary>
    /// Number of plot definitions, used as the denominator of the "n/total" texts and the office
    /// slider.
    /// </summary>
    private int m_totalPlots;

    [Header("HUD")]
	private GameObject m_currentHUDicon;
	public Text CurrentLevelPlotsAmount_HUD;
	public GameObject CurrentLevelPlotsAmountHUD_Locked;
	public GameObject CurrentLevelPlotsAmountHUD_Bronze;
	public GameObject CurrentLevelPlotsAmountHUD_Silver;
	public GameObject CurrentLevelPlotsAmountHUD_Gold;
	public GameObject CurrentLevelPlotsAmountHUD_Platinum;
	public GameObject CurrentLevelPlotsAmountHUD_PlatinumLevel;
    [Header("Office")]
	private GameObject m_currentOfficeStatus;
	public Text CurrentLevelPlotsAmount_Office;
	public Slider CurrentLevelPlotsAmount_OfficeSlider;
	public GameObject CurrentLevelPlotsAmountOffice_Locked;
	public GameObject CurrentLevelPlotsAmountOffice_Bronze;
	public GameObject CurrentLevelPlotsAmountOffice_Silver;
	public GameObject CurrentLevelPlotsAmountOffice_Gold;
	public GameObject CurrentLevelPlotsAmountOffice_Platinum;
	public GameObject CurrentLevelPlotsAmountOffice_PlatinumLevel;
    public Text CurrentPlatinumLevelText;


    #endregion

    #region Dynamic Audio
    public DynamicClip NormalPieceFound;
    public DynamicClip BronzePieceFound;
    public DynamicClip SilverPieceFound;
    public DynamicClip GoldPieceFound;
    public DynamicClip PlatinumPieceFound;
    #endregion

    #region Reactive Unity Loop
    private void Start()
    {
		game.Player.CoinGachaPrice
            .Subscribe(price => NextCoinPurchasePriceText.text = BigString.ToString(price, 2))
			.AddTo(this);

        // Ad views only roll for a box once the player's most unlocked plots reach
        // minPlotsUnlockedForBoxes; the same gate applies to both swipe streams below.
        ads.AdsWatched
            .Where(_ => game.Player.MostPlotsUnlocked.Value >= game.minPlotsUnlockedForBoxes)
            .Subscribe(ad => NewAdWatched(ad.placement.ToString()))
            .AddTo(this);

        // Skip(1) drops the first value the stream emits, so that value never rolls for a box.
        game.UI.CollectSwipes
            .Skip(1)
            .Where(_ => game.Player.MostPlotsUnlocked.Value >= game.minPlotsUnlockedForBoxes)
            .Subscribe(plot => NewCollectionSwipe(plot))
			.AddTo(this);

        game.UI.HarvestSwipes
            .Skip(1)
            .Where(_ => game.Player.MostPlotsUnlocked.Value >= game.minPlotsUnlockedForBoxes)
            .Subscribe(plot => NewHarvestSwipe(plot))
            .AddTo(this);

        // These three subscriptions share one stream: normal boxes raise the unopened count, every
        // non-gem grant shows a banner, and swipe grants also animate a box from the plot.
        NewGachaBoxes
			.Where(box => box.BoxType == GachaBoxManager.eBoxType.normal)
			.Subscribe(box => {
				game.Player.UnopenedNormalGachaBoxes.Value++;
			}).AddTo(this);

        NewGachaBoxes
            .Where(box => box.GainType != eGainType.gemPurchase)
			.Subscribe(box => {
                // Gem purchases are excluded here because NewPurchaseWithGems shows its own
                // thank-you banner.
                game.UI.MakeShoeboxNotificationBannerObject(localization.Text("CODE.ShoeboxFound.Text"));
			}).AddTo(this);

		NewGachaBoxes
			.Where(box => box.GainType == eGainType.collectionSwipe || box.GainType == eGainType.harvestSwipe)
			.Subscribe(box => {
				InstantiateBoxToPlot(box);
			}).AddTo(this);
            
		// Runs whenever either the plot count or the box count changes; the lambda keeps only the
		// box count and re-reads the plot count from Value.
		game.Player.MostPlotsUnlocked
            .CombineLatest(game.Player.UnopenedNormalGachaBoxes, (_, boxes) => boxes)
			.Select(boxes => boxes > 0)
			.Subscribe(boxesAvailable => {
				// Example: with 5 plots and 2 boxes, only the container and the before-mastery
				// button show; with 12 plots and 0 boxes, the container and the no-more-boxes
				// button show.
				UnopenedBoxes_OfficeButton.SetActive(game.Player.MostPlotsUnlocked.Value >= 9 && boxesAvailable);
				GachaOpenContainer.SetActive(game.Player.MostPlotsUnlocked.Value >= 9 || boxesAvailable);
				game.UI.ShowPlotDiscStateOffice.Value = (game.Player.MostPlotsUnlocked.Value >= 9 || boxesAvailable);
				NoMoreBoxesButton.SetActive(!boxesAvailable && !(game.Player.MostPlotsUnlocked.Value < 9));
				BoxesToOpenButton.SetActive(boxesAvailable && !(game.Player.MostPlotsUnlocked.Value < 9));
                BoxesToOpenBeforeMasteryUnlockedButton.SetActive(boxesAvailable && game.Player.MostPlotsUnlocked.Value < 9);
			})
			.AddTo(this);

		// The same unopened count is mirrored into three labels that sit in different panels.
		game.Player.UnopenedNormalGachaBoxes
			.SubscribeToText(UnopenedBoxesText)
			.AddTo(this);

        game.Player.UnopenedNormalGachaBoxes
            .SubscribeToText(UnopenedBoxesBeforeMasteryUnlockedText)
            .AddTo(this);

        game.Player.UnopenedNormalGachaBoxes
            .SubscribeToText(UnopenedBoxes_OfficeButtonText)
            .AddTo(this);

        // At 9 unlocked plots the mastery and buy panes replace their unlock placeholders, and
        // they swap back below 9.
        game.Player.MostPlotsUnlocked
            .Select(unlocked => unlocked >= 9)
			.Subscribe(showMastery => {
                MasteryContentPane.SetActive(showMastery);
                MasteryUnlockPane.SetActive(!showMastery);
                BuyContentPane.SetActive(showMastery);
                BuyUnlockPane.SetActive(!showMastery);
			})
			.AddTo(this);

		var coinPurchaseInitPrice = BigDouble.create(1, game.settings.MinimumExponentForCashGachaPurchase);
		// Max keeps a saved price that is already higher and only lifts a lower one up to the
		// floor built from the settings exponent.
		game.Player.CoinGachaPrice.Value = BigDouble.Max(game.Player.CoinGachaPrice.Value, coinPurchaseInitPrice);
		// The coin purchase button is interactable only while money is at least the current price,
		// and it is re-evaluated when either value changes.
		game.Player.Money
			.CombineLatest(game.Player.CoinGachaPrice, (money, price) => {
				return money >= price;
			})
			.Subscribe(buyable => {
				NextCoinPurchaseButton.interactable = buyable;
			}).AddTo(this);

        // Each piece the service adds starts a reveal; duplicates use the same path with the
        // duplicate flag set.
        gacha.AddedPieces
            .Subscribe(p => SetupPuzzlePieceForSequence(p)).AddTo(this);
        
        gacha.DuplicatePieces.Subscribe(
            p => SetupPuzzlePieceForSequence(p, true)).AddTo(this);

		m_totalPlots = game.PlotData.NameToData.Keys.Count();

		bindMonitorCurrentCardLevel();

        Transform shoeBoxAnimPoolParent = game.UI.transform.Find("objectPools/shoeBoxAnim");
		// Both pools are parented under named children of the UI's objectPools transform and start
		// with 3 objects.
		m_shoeBoxAnimPooler = new PoolManager(ShoeBoxAnim, 3, inst, shoeBoxAnimPoolParent, true);
		Transform shoeBoxCollectablePoolParent = game.UI.transform.Find("objectPools/shoeBoxCollectables");
		m_shoeBoxCollectablePooler = new PoolManager(ShoeBoxSlerp, 3, inst, shoeBoxCollectablePoolParent, true);
	}
    #region Bindings For Current Level UI

    /// <summary>
    /// Shows the office and HUD icons for one level only while that level is the current collection
    /// level and the platinum level is 0. Example: at Gold with platinum 0 only the Gold icons
    /// show; at platinum 2 all five are hidden. DistinctUntilChanged skips repeated SetActive
    /// calls.
    /// </summary>
    void bindCurrentLevelStatusVisibility(CardLevel level)
	{
	    gacha.CurrentCollectionLevel.Select(cur => cur == level)
            .CombineLatest(gacha.CurrentPlatinumLevel, (isCurrent, platinumLevel) => platinumLevel == 0 && isCurrent)
            .DistinctUntilChanged()
            .Subscribe(visible => {
	              getOfficeStatusGameObject(level).SetActive(visible);
	              getPlotStatusIconGameObject(level).SetActive(visible);
            })
            .AddTo(this);
	}

	/// <summary>
	/// Binds one visibility rule per level, then the platinum-level indicator and its number, then
	/// the progress text and slider.
	/// </summary>
	void bindMonitorCurrentCardLevel()
	{
		CardLevelExt.AllLevels.ToList()
			.ForEach(level => {
				bindCurrentLevelStatusVisibility(level);
			});

        // Any platinum level above 0 shows the platinum-level icons in both the office and the
        // HUD.
        gacha.CurrentPlatinumLevel
            .Select(plat => plat > 0)
            .DistinctUntilChanged()
            .Subscribe(visible => {
                CurrentLevelPlotsAmountOffice_PlatinumLevel.SetActive(visible);
                CurrentLevelPlotsAmountHUD_PlatinumLevel.SetActive(visible);
            }).AddTo(this);

        gacha.CurrentPlatinumLevel
            .Subscribe(l => CurrentPlatinumLevelText.text = ""+l)
            .AddTo(this);
        
		// Below 9 plots the text follows the unlocked plot count; from 9 on, Switch moves to
		// CurrentLevelIngredients and drops the earlier inner stream. Example: 5 plots with 40
		// definitions reads "5/40".
		var amountText = game.Player.MostPlotsUnlocked
            .Select(c => {
                return (c < 9) ? Observable.Return(c) : 
                                            gacha.CurrentLevelIngredients; 
            })
			.Switch()
            .Select(amount => "" + amount + "/" + m_totalPlots);
        amountText.SubscribeToText(CurrentLevelPlotsAmount_HUD)
			.AddTo(this);
        amountText.SubscribeToText(CurrentLevelPlotsAmount_Office)
            .AddTo(this);
		// Unlike the text, the slider always follows the ingredient count: 10 of 40 gives 0.25.
		gacha.CurrentLevelIngredients.Select(amount => (float)amount / m_totalPlots)
			.Subscribe(normalizedAmount => CurrentLevelPlotsAmount_OfficeSlider.value = normalizedAmount)
			.AddTo(this);
	}

    /// <summary>
    /// Maps a level to its office status object; any level without a case falls back to the Locked
    /// object.
    /// </summary>
    GameObject getOfficeStatusGameObject(CardLevel level)
    {
        switch (level)
        {
            case CardLevel.Locked:
                return CurrentLevelPlotsAmountOffice_Locked;
            case CardLevel.Bronze:
                return CurrentLevelPlotsAmountOffice_Bronze;
            case CardLevel.Silver:
                return CurrentLevelPlotsAmountOffice_Silver;
            case CardLevel.Gold:
                return CurrentLevelPlotsAmountOffice_Gold;
            case CardLevel.Platinum:
                return CurrentLevelPlotsAmountOffice_Platinum;
        }
        return CurrentLevelPlotsAmountOffice_Locked;
    }

    /// <summary>
    /// Same mapping for the HUD icons, with the same Locked fallback.
    /// </summary>
    GameObject getPlotStatusIconGameObject(CardLevel level)
    {
        switch (level)
        {
            case CardLevel.Locked:
                return CurrentLevelPlotsAmountHUD_Locked;
            case CardLevel.Bronze:
                return CurrentLevelPlotsAmountHUD_Bronze;
            case CardLevel.Silver:
                return CurrentLevelPlotsAmountHUD_Silver;
            case CardLevel.Gold:
                return CurrentLevelPlotsAmountHUD_Gold;
            case CardLevel.Platinum:
                return CurrentLevelPlotsAmountHUD_Platinum;
        }
        return CurrentLevelPlotsAmountHUD_Locked;
    }
    #endregion
    #endregion
    #region Pool and Shuttle Opening Boxes from Swipes
    /// <summary>
    /// GainDetail holds the plot id for swipe grants, so unknown plots are skipped. The box is also
    /// skipped when the pool returns null.
    /// </summary>
    void InstantiateBoxToPlot(BoxGained box)
    {
        if  (!game.Plots.ContainsKey(box.GainDetail))
            return;
        
        var clone = m_shoeBoxAnimPooler.GetPooledObject();
		if (clone == null)
			return;
        
		// Projects the plot's world position through the main camera's viewport into the UI
		// camera's world space, then fixes z at -5.
		Vector3 worldPos = game.UICamera.ViewportToWorldPoint(Camera.main.WorldToViewportPoint(game.Plots[box.GainDetail].transform.position));
        clone.transform.position = new Vector3(worldPos.x, worldPos.y, -5);
		clone.SetActive(true);

		// Interval with Take(1) fires once, so the box stays over the plot for 1.5 seconds before
		// it flies.
		Observable.Interval(TimeSpan.FromSeconds(1.5)).Take(1).Subscribe(_ => {
			SlerpBoxToHUD(clone);
		}).AddTo(this);
    }

	/// <summary>
	/// Hides the plot animation and sends a pooled collectable from its position to ShoeBoxTarget
	/// over 0.5, passing ShoeboxHitAnimator with the "Coinhit" name; nothing flies when the pool
	/// returns null.
	/// </summary>
	void SlerpBoxToHUD(GameObject anim)
	{
		anim.SetActive(false);

        var clone = m_shoeBoxCollectablePooler.GetPooledObject();
		if (clone == null)
			return;
		
        var slerpComponent = clone.GetComponent<SlerpParticle>();
        slerpComponent.SlerpParticlesFromUIToUI
					(anim.transform.position,
                     ShoeBoxTarget.position,
                     0.5f, 
			   		 ShoeboxHitAnimator,
			   		 "Coinhit",
			   		 true);
	}
    #endregion

    public void OpenGachaBox()
    {
        // The Android back button is disabled for the reveal; within this class it is only turned
        // back on in the debug skip branch of SetupPuzzlePieceForSequence.
        var androidBack = game.UI.BackButton.gameObject.GetComponent<AndroidBackButton>();
        androidBack.enabled = false;

        gacha.OpenGachaBox();
    }
    #region Opening Sequence Methods
    /// <summary>
    /// Builds the reveal from the piece's previous state: a frame for the previous level, the crop
    /// image masked inside it, and the card with its earlier pieces. The sound and the end state
    /// follow on timers.
    /// </summary>
    void SetupPuzzlePieceForSequence(UnlockPiece p,
                                     bool duplicate = false)
    {
        // With both debug flags set, the reveal is skipped entirely and the back button is
        // restored at once.
        if (game.settings.DebugBuild && game.settings.SkipGachaBoxSequence)
        {
            var androidBack = game.UI.BackButton.gameObject.GetComponent<AndroidBackButton>();
            androidBack.enabled = true;
            return;
        }
        
		// Clears any effects and the continue button left over from the previous reveal.
		ResetOpeningSequenceStates();

		if (m_currentPieceFrame != null)
			GameObject.Destroy(m_currentPieceFrame);
        
		m_currentPieceFrame = inst.Instantiate("FarmMastery/PieceFrames/puzzleFrame"+p.PreviousLevel);
		m_currentPieceFrame.transform.SetParent(FrameTransform, false);
        Transform piecemask = m_currentPieceFrame.transform.Find("parent/mask");
            
		m_currentPlotPicture = inst.Instantiate("FarmMastery/cropImages/cropImage"+p.IngredientName);
		m_currentPlotPicture.transform.SetParent(piecemask, false);
        // Grid positions are filled row by row, with y outer and x inner. Example: gridSize 3 and
        // frame width 100 give xMax 100 and xMin -100, so position 0 is (100,-100), position 2 is
        // (-100,-100) and position 3 is (100,0). The picture is scaled to 1.5.
        float gridSize = gacha.cardGridSize(p.PreviousLevel);
        float plotscale = gridSize / 2f;
        var frameRect = m_currentPieceFrame.GetComponent<RectTransform>().rect;
        var frameWidthTotal = frameRect.width * (gridSize - 1);    
        var xWidthHalf = frameWidthTotal / 2;    
        var xMax = xWidthHalf;
        var xMin = -xWidthHalf;

        float frameWidth = frameRect.width;

        var localPositions = new List<Vector3>();
        int i = 0;
        for (int y= 0; y<gridSize; y++)
            for (int x= 0; x< gridSize; x++)
            {
                var xpos=(xMax) + ((x%gridSize) * -frameWidth);
                var ypos=(xMin) + (y%gridSize) * frameWidth;

                i++;
                var pos = new Vector3(xpos, ypos, 0);
                localPositions.Add(pos);
            }
        	

        // p.Position must be below gridSize squared, or the list index throws.
        m_currentPlotPicture.transform.localPosition = localPositions[p.Position];
        m_currentPlotPicture.transform.localScale = new Vector3(plotscale, plotscale, 0);

        SetupPuzzleForSequence(p.IngredientName,
                               p.PreviousLevel,
                               p.PreviouslyUnlocked.ToList(),
                               p.PreviousPlatinumLevel);

        // The sound plays 1.5 seconds in, and the end state shows at 5.8 seconds; each timer fires
        // once.
        Observable.Interval(TimeSpan.FromSeconds(1.5)).Take(1).Subscribe(_ => {
            PlayPieceFoundSound(p.PreviousLevel);
        }).AddTo(this);

        Observable.Interval(TimeSpan.FromSeconds(5.8f)).Take(1).Subscribe(_ => {
            ShowEndStateofPuzzleOpening(p, duplicate);
        }).AddTo(this);
    }

    /// <summary>
    /// Picks the found sound by the piece's previous level; unlisted levels use the normal sound.
    /// </summary>
    void PlayPieceFoundSound(CardLevel l)
    {
        switch(l)
        {
            case CardLevel.Locked:
                NormalPieceFound.Play();
                break;
            case CardLevel.Bronze:
                BronzePieceFound.Play();
                break;
            case CardLevel.Silver:
                SilverPieceFound.Play();
                break;
            case CardLevel.Gold:
                GoldPieceFound.Play();
                break;
            case CardLevel.Platinum:
                PlatinumPieceFound.Play();
                break;
            default:
                NormalPieceFound.Play();
                break;
        }
    }

    /// <summary>
    /// Replaces the displayed card with a fresh one whose data is filled from the arguments. Init
    /// is called last, after the level, pieces, platinum level and parent are set.
    /// </summary>
    void SetupPuzzleForSequence(string plotName, CardLevel l, List<int> pieces, int platinumLevel)
    {
		if (m_currentPuzzleCard != null)
			GameObject.Destroy(m_currentPuzzleCard);

        m_currentPuzzleCard = inst.Instantiate(CardPrefab);
        var card = m_currentPuzzleCard.GetComponent<CardManager>();
        card.data = new CardData { IngredientName = plotName };
        card.data.CardLevels.Value = l;
        foreach(var piece in pieces)
            card.data.UnlockedPieces.Add(piece);
        card.data.PlatinumLevels.Value = platinumLevel;

        m_currentPuzzleCard.transform.SetParent(PuzzleTransform, false);
        card.Init();
    }

    /// <summary>
    /// Adds the new piece to the displayed card, then compares the previous level with the player's
    /// current card data, found with First, to choose the effect.
    /// </summary>
    void ShowEndStateofPuzzleOpening(UnlockPiece p, bool duplicate)
    {
        var card = m_currentPuzzleCard.GetComponent<CardManager>();
        card.data.UnlockedPieces.Add(p.Position);

        var cardData = game.Player.CardDatas.First(d => d.IngredientName==p.IngredientName);

        // A duplicate piece awards 1 gem and then falls through to the continue button and the
        // highlight.
        if (duplicate)
        {
            PuzzleDuplicatePieceDiscoveredEffect.SetActive(true);
            game.GainFunds(new BigDouble(1), GameService.CurrencyType.gem, "Duplicate piece", "Gacha Sequence");
        }else if (p.PreviousLevel != cardData.CardLevels.Value)
        {
            if (cardData.CardLevels.Value == CardLevel.Bronze)
            {
                var plot = game.PlotData.NameToData[p.IngredientName];
                var name = localization.Text(plot.NameKey());
                var str = localization.Text("CODE.FarmMastery.CropNameDiscovered.text", name);
                CropDiscoveredText.text = str;
                PuzzlePlotDiscoveredEffect.SetActive(true);
            }
            else
            {
                var plot = game.PlotData.NameToData[p.IngredientName];
                var name = localization.Text(plot.NameKey());
                var str = localization.Text("CODE.FarmMastery.CropNameLevelUp.text", name);
                CropLevelUpText.text = str;
                PuzzleLevelUpEffect.SetActive(true);
            }

            SetupPuzzleForSequence(p.IngredientName,
                                   cardData.CardLevels.Value,
                                  cardData.UnlockedPieces.ToList(),
                                   cardData.PlatinumLevels.Value);


            PuzzlePieceSequenceContinueButton.SetActive(true);          
            return;
        }
        else
        {
            // If the level is unchanged and still Locked, the piece is shown as unknown, with no
            // crop name; seasonal-gift pieces use their own effect in both branches.
            if (cardData.CardLevels.Value == CardLevel.Locked)
            {
                if (p.FromSeasonalGift)
                    PuzzleRudolfDecemberPieceEffect.SetActive(true);
                else
                    PuzzleUnknownPieceDiscoveredEffect.SetActive(true);
            }
            else
            {
                var plot = game.PlotData.NameToData[p.IngredientName];
                var name = localization.Text(plot.NameKey());
                var str = localization.Text("CODE.FarmMastery.CropNameFound.text", name);
                CropPieceFoundText.text = str;
                if (p.FromSeasonalGift)
                    PuzzleRudolfDecemberPieceEffect.SetActive(true);
                else
                    PuzzleKnownPieceDiscoveredEffect.SetActive(true);
            }

        }
        PuzzlePieceSequenceContinueButton.SetActive(true);

        // Highlight children are named from 1, so position 0 triggers "pos1". Locked cards are
        // skipped, and a missing child or animator is ignored.
        if (p.PreviousLevel != CardLevel.Locked)
        {
            var fgMask = m_currentPuzzleCard.transform.Find("fgMask");

            var pos = p.Position + 1;
            Transform plotPos = fgMask.transform.FindDeepChild("pos" + pos);
            if (plotPos != null)
            {
                
				var animator = plotPos.gameObject.GetComponentInChildren<Animator>();
				if (animator != null)
				{
					animator.SetTrigger("highlight");
				}
            }       
        }
    }

	/// <summary>
	/// Hides every effect object and the continue button so that only the next result shows.
	/// </summary>
	public void ResetOpeningSequenceStates()
	{
		PuzzleLevelUpEffect.SetActive(false);
		PuzzlePlotDiscoveredEffect.SetActive(false);
		PuzzleUnknownPieceDiscoveredEffect.SetActive(false);
		PuzzleKnownPieceDiscoveredEffect.SetActive(false);
        PuzzleDuplicatePieceDiscoveredEffect.SetActive(false);
        PuzzlePieceSequenceContinueButton.SetActive(false);
        PuzzleRudolfDecemberPieceEffect.SetActive(false);
	}
    #endregion
    #region Gain Gacha Boxes From Types
    /// <summary>
    /// The banner shows even when the setting is 0. Each loop pass assigns a new box, so every box
    /// is emitted to the subscribers separately.
    /// </summary>
    public void NewPurchaseWithGems(string productID)
    {
        game.UI.MakeShoeboxNotificationBannerObject(localization.Text("boots.purchaseThankYou07"));
		for (var i = 0; i < game.settings.GachaBoxesWithGemPurchase; i++)
		{
			NewGachaBoxes.Value = new BoxGained(1, eBoxType.normal, eGainType.gemPurchase, productID);
		}
	}

    /// <summary>
    /// Nothing is granted if SpendFunds fails. The box label uses the price before the increase;
    /// then the price is multiplied, so 1000 with a multiplier of 1.5 becomes 1500.
    /// </summary>
    public void NewPurchaseWithCoins()
    {
        var success = game.SpendFunds(game.Player.CoinGachaPrice.Value,
                                    GameService.CurrencyType.coin, "Gacha",
                                    BigString.ToString(game.Player.CoinGachaPrice.Value, 2));

        if (!success)
            return;

		NewGachaBoxes.Value = new BoxGained(1, eBoxType.normal, eGainType.coinPurchase, "Gacha_"+BigString.ToString(game.Player.CoinGachaPrice.Value, 2));
		game.Player.CoinGachaPrice.Value *= game.settings.CoinGachaMultiplier;
	}

	/// <summary>
	/// A box is granted when the setting is above the roll: with a setting of 0.05, a roll of 0.03
	/// grants a box and 0.07 does not.
	/// </summary>
	public void NewCollectionSwipe(string plotID)
    {
		double chance = GachaService.RandomDouble(0,1.0); 
		if (game.settings.GachaBoxOnCollectSwipeChance > chance)
		{
			NewGachaBoxes.Value = new BoxGained(1, eBoxType.normal, eGainType.collectionSwipe, plotID);
		}
	}

	/// <summary>
	/// Same roll as collection swipes, using the harvest chance and recording the plot as a harvest
	/// swipe.
	/// </summary>
	public void NewHarvestSwipe(string plotID)
	{
		double chance = GachaService.RandomDouble(0,1.0); 
		if (game.settings.GachaBoxOnHarvestSwipeChance > chance)
		{
			NewGachaBoxes.Value = new BoxGained(1, eBoxType.normal, eGainType.harvestSwipe, plotID);
		}
	}

	/// <summary>
	/// Same roll using the ad chance; the placement name is stored as the gain detail.
	/// </summary>
	public void NewAdWatched(string placement)
	{
		double chance = GachaService.RandomDouble(0,1.0); 
		if (game.settings.GachaBoxOnAdWatchedChance > chance)
		{
			NewGachaBoxes.Value = new BoxGained(1, eBoxType.normal, eGainType.ad, placement);
		}
	}
    #endregion

    #region Utilities and Support Enums
    /// <summary>
    /// Only normal boxes are created in this class, and only normal boxes raise the unopened count.
    /// </summary>
    public enum eBoxType
    {
		none,
		normal,
		rare,
		christmas
    }

    /// <summary>
    /// The gain type decides which Start subscribers react: gem purchases get no banner here, and
    /// only the two swipe types animate a box from a plot.
    /// </summary>
    public enum eGainType
    {
        none,
		ad,
        harvestSwipe,
        gemPurchase,
        coinPurchase,
        collectionSwipe
    }
    #endregion
}
