/*
 * Draws weighted random puzzle pieces for ingredient cards and keeps reactive summaries of the
 * player's card collection. Init builds one weight range per plot, then wires the properties and
 * subscriptions. OpenGachaBox and BuyUniquePiece assign a drawn piece to UnlockedPieces. Its
 * subscribers record new pieces, level a card up when its grid fills and start the UI sequence. A
 * card that first reaches the level after Locked gets a farm plot.
 */
using UnityEngine;
using Zenject;
using UniRx;
using System.Collections.Generic;
using System;
using System.Linq;

/// <summary>
/// Both ends are inclusive, and IsValid requires Minimum not above Maximum.
/// </summary>
public class Range<T> where T : IComparable<T> {
	public T Minimum { get; set; }

	public T Maximum { get; set; }

	public override string ToString()
	{
		return string.Format("[{0} - {1}]", Minimum, Maximum);
	}
	public bool IsValid()
	{
		return Minimum.CompareTo(Maximum) <= 0;
	}
	public bool ContainsValue(T value)
	{
		return (Minimum.CompareTo(value) <= 0) && (value.CompareTo(Maximum) <= 0);
	}
	public bool IsInsideRange(Range<T> Range)
	{
		return this.IsValid() && Range.IsValid() && Range.ContainsValue(Minimum) && Range.ContainsValue(Maximum);
	}
	public bool ContainsRange(Range<T> Range)
	{
		return this.IsValid() && Range.IsValid() && this.ContainsValue(Range.Minimum) && this.ContainsValue(Range.Maximum);
	}
}

class GachaService {
	[Inject] GameSettings gameSettings;
	[Inject] GameService game;
	[Inject("Root")] GameObject root;
	/// <summary>
	/// Consecutive ranges start at 1, one per plot, each as wide as the plot's rarity weight;
	/// RandomizePiece picks the plot whose range holds the drawn number.
	/// </summary>
	List<Tuple<Range<int>, string>> PlotRandomizer = new List<Tuple<Range<int>, string>>();

	public IObservable<UnlockPiece> AddedPieces;
	public IObservable<UnlockPiece> DuplicatePieces;
	public ReactiveProperty<UnlockPiece> UnlockedPieces = Observable.Never<UnlockPiece>().ToReactiveProperty();
	public ReactiveProperty<CardLevel> CurrentCollectionLevel;
	public ReactiveProperty<int> CurrentPlatinumLevel;
	public ReactiveProperty<int> CurrentLevelIngredients;

	/// <summary>
	/// System.Random is not thread-safe, so each generator is used only under its own lock.
	/// </summary>
	static readonly System.Random random = new System.Random();
	static readonly object syncLock = new object();

	static readonly System.Random randomDouble = new System.Random(); 
	static readonly object syncLockDouble = new object();
	[PostInject]
	void Init() {
		foreach(KeyValuePair<string, PlotData> plotData in game.PlotData.NameToData) {
			// Each range begins right after the previous one, so there are no gaps: weights 10 and
			// 5 give [1 - 10] and [11 - 15], and a weight of 0 gives a range that never matches.
			int min = this.PlotRandomizer.Count > 0 ? this.PlotRandomizer.Last().Item1.Maximum + 1 : 1;
		    int max = min + RarityToWeight(plotData.Value.Rarity) - 1;
			Range<int> range = new Range<int>() { Minimum = min, Maximum = max};
			PlotRandomizer.Add(new Tuple<Range<int>, string>(range, plotData.Key));
		}

		// CurrentCollectionLevel must be assigned first because both later bindings read it, and
		// the ingredient binding also reads CurrentPlatinumLevel.
		bindCurrentCollectionLevels();
		bindCurrentPlatinumLevel();
		bindCurrentLevelIngredients();
			
		bindUnlocking();

		bindCreatePlotDataForUnlocked();
	}

	void bindCurrentCollectionLevels() {
		CurrentCollectionLevel = game.Player.CardDatas
			.Select(d => d.CardLevels)
			.CombineLatest()
			.Select(levels => levels.Aggregate(CardLevel.Platinum, (a, l) => (int)l < (int)a ? l: a))
			.DistinctUntilChanged().ToReactiveProperty();
	}
	void bindCurrentLevelIngredients() {
		// Counts cards that are above the collection level, or Platinum above
		// CurrentPlatinumLevel; for example, collection Silver with cards Gold, Silver, Silver
		// gives 1.
		CurrentLevelIngredients = CurrentCollectionLevel
			.CombineLatest(CurrentPlatinumLevel, (collectionLevel, platinumLevel) => 
				game.Player.CardDatas.Select(d => 
					d.CardLevels.CombineLatest(d.PlatinumLevels, (l, p) => (int)l > (int)collectionLevel || (l == CardLevel.Platinum && p > platinumLevel))
				).CombineLatest()
				.Select(levels => levels.Where(l => l == true).Count())
			).Switch().DistinctUntilChanged().ToReactiveProperty();
	}
	void bindCurrentPlatinumLevel() {

		// Stays 0 until the collection first reaches Platinum, then follows the lowest platinum
		// level of all cards.
		CurrentPlatinumLevel = CurrentCollectionLevel
			.Where(l => l == CardLevel.Platinum)
			.Take(1)
			.Select(collectionLevel => game.Player.CardDatas
				.Select(d => d.PlatinumLevels)
				.CombineLatest()
				.Select(levels => levels.Min())
			)
			.Switch().DistinctUntilChanged().StartWith(0).ToReactiveProperty();
	}

	void bindCreatePlotDataForUnlocked() {
		// Only the first emission of the level after Locked counts, and a plot is made only if the
		// farm lacks one.
		game.Player.CardDatas.ToList().ForEach(cd => 
			cd.CardLevels
				.Where(l => l == CardLevelExt.Next(CardLevel.Locked))
				.Take(1)
				.Where(_ => !game.Player.FarmState.Keys.Contains(cd.IngredientName)) 
				.Subscribe(__ =>{
					NewPlotFound(cd);
				}).AddTo(root)
		);
	}

	public int BonusPercentage(CardData data) {
		switch(data.AchievedLevel.Value) {
			case CardLevel.Locked:
				return 0;
			case CardLevel.Bronze:
				return gameSettings.PercentBonusForBronze;
			case CardLevel.Silver: 
				return gameSettings.PercentBonusForSilver;
			case CardLevel.Gold:
				return gameSettings.PercentBonusForGold;
			case CardLevel.Platinum:
				// Platinum level 3 gives the base bonus plus twice AdditionalBonusForPlantinum.
				return gameSettings.PercentBonusForPlatinum + (data.PlatinumLevels.Value -1) * gameSettings.AdditionalBonusForPlantinum;
			default:
				return 0;
		}
	}

	void NewPlotFound(CardData cd) {
		game.Player.FarmState[cd.IngredientName] = new PlotState(cd.IngredientName, 1.0f);
		bool isDefault = false;
		// A plot that is not the default at positions 1 to 9 is recorded as discovered this
		// season.
		for (int i = 1; i < 10; i++) {
			if(game.PlotData.getDefaultPlotNameForPosition(i) == cd.IngredientName) {
				isDefault = true;
				break;
			}
		}
		if(!isDefault) {
			game.Player.NonDefaultPlotsDiscoveredThisSeason.Add(cd.IngredientName);
		}
	}

	void bindUnlocking() {
		// Whether a piece counts as new or duplicate depends on the card's state before the draw.
		AddedPieces = UnlockedPieces
			.Where(p => !p.PreviouslyUnlocked.Contains(p.Position));
		DuplicatePieces = UnlockedPieces
			.Where(p => p.PreviouslyUnlocked.Contains(p.Position));

		AddedPieces.Subscribe(p => {
			game.UI.StartGachaSequence();
			CardData cd = game.Player.CardDatas.First(d => d.IngredientName == p.IngredientName);
			cd.UnlockedPieces.Add(p.Position);
			Debuggable.debug(this, "Got a pieces for " + cd.IngredientName + "_" + cd.CardLevels.Value.ToString()
				+ cd.UnlockedPieces.Count + " >= " + cardGridMaxAmount(cd.CardLevels.Value));
			if(cd.UnlockedPieces.Count >= cardGridMaxAmount(cd.CardLevels.Value)) {
				
				if(cd.CardLevels.Value == CardLevel.Platinum) {
					// Platinum has no next level, so the same value is re-sent with a forced
					// notify, which an equal assignment would skip, and the platinum level counts
					// up.
					cd.CardLevels.SetValueAndForceNotify(CardLevel.Platinum);
					cd.PlatinumLevels.Value ++;
				} else {
					cd.CardLevels.Value = cd.CardLevels.Value.Next();
				}
				Debuggable.debug(this, "Got all the pieces for " + cd.IngredientName + "_" + cd.CardLevels.Value.ToString() + ". Leveling up the plot");
			}
		}).AddTo(root);
		DuplicatePieces.Subscribe(p => {
			game.UI.StartGachaSequence();
		}).AddTo(root);
	}

	int RarityToWeight(PlotRarity r) {
		switch(r) {
			case PlotRarity.common:    return game.settings.PieceWeightCommon;
			case PlotRarity.uncommon:  return game.settings.PieceWeightUncommon;
			case PlotRarity.rare:      return game.settings.PieceWeightRare;
			case PlotRarity.legendary: return game.settings.PieceWeightLegendary;
			default:
				return game.settings.PieceWeightCommon;
		}
	}

	public int cardGridMaxAmount(CardLevel level) {
		int size = cardGridSize(level);
		// Grids are square, so a width of 3 holds 9 pieces.
		return size * size;
	}

	public int cardGridSize(CardLevel level) {
		switch(level) {
			case CardLevel.Locked:  return gameSettings.PuzzleWidthUnlock;
			case CardLevel.Bronze:  return gameSettings.PuzzleWidthBronze;
			case CardLevel.Silver:  return gameSettings.PuzzleWidthSilver;
			case CardLevel.Gold:  return gameSettings.PuzzleWidthGold;
			case CardLevel.Platinum:  return gameSettings.PuzzleWidthPlatinum;
			default:
				throw new Exception("Unknown Gridsize for: " + level);
		}
	}

	public void OpenGachaBox() {
		if(game.Player.UnopenedNormalGachaBoxes.Value > 0) {

			// Assigning UnlockedPieces fires the subscriptions from bindUnlocking.
			game.Player.UnopenedNormalGachaBoxes.Value --;
			UnlockedPieces.Value = RandomizePiece();
		}
	}

	public bool BuyUniquePiece()
	{
		UnlockPiece unique = RandomizePiece(0, true);
		// The button is disabled before the result is checked, so it stays off even when false is
		// returned.
		game.UI.BackButton.gameObject.GetComponent<AndroidBackButton> ().enabled = false;
		if(unique != null) {
			UnlockedPieces.Value = unique;
			return true;
		}
		return false;
	}

	UnlockPiece RandomizePiece(int triedTimes = 0, bool unique = false) {
	
		// Next excludes its upper bound, so adding 1 lets the top value be drawn; each plot name
		// needs a CardData with that IngredientName, or First throws.
		int max = this.PlotRandomizer.Last().Item1.Maximum + 1;
		int randomNumber = RandomNumber(1, max);
		string plotName = this.PlotRandomizer.First(entry => entry.Item1.ContainsValue(randomNumber)).Item2;
		
		int pieceRandomNum = 0;
		var card = game.Player.CardDatas.First(d => plotName == d.IngredientName);
		int gridSize = cardGridSize(card.CardLevels.Value);
		int gridMax = gridSize * gridSize;
	    // Position runs from 0 to gridMax - 1.
	    pieceRandomNum = RandomNumber(0, gridMax);

		// In unique mode, an unlocked position redraws both the plot and the piece, up to 200
		// retries, and then gives null.
		if(unique && card.UnlockedPieces.ToList().Contains(pieceRandomNum)) {
			if(triedTimes < 200) { 
				return RandomizePiece(triedTimes + 1, true);
			} else {
				return null;
			}
		}

		// Debug builds with GachaAlwaysFits redraw duplicates up to 200 times, then accept one.
		if ((game.settings.GachaAlwaysFits && game.settings.DebugBuild) && (triedTimes < 200) && card.UnlockedPieces.ToList().Contains(pieceRandomNum)) {
			return RandomizePiece(triedTimes + 1);
		}

		return new UnlockPiece() {
			IngredientName = plotName,
			PreviousLevel = card.CardLevels.Value,
			PreviousPlatinumLevel = card.PlatinumLevels.Value,
			PreviouslyUnlocked = card.UnlockedPieces.ToList(),
			Position = pieceRandomNum,
			FromSeasonalGift = false,
		};
	}

	public static int RandomNumber(int min, int max) {
		lock(syncLock) { // synchronize
			return random.Next(min, max);
		}
	}

	public static double RandomDouble(double min, double max) {
		lock(syncLockDouble) { // synchronize
			// NextDouble is below 1, so the result lies in [min, max).
			return min + randomDouble.NextDouble() * (max - min);
		}
	}

}



/// <summary>
/// asDictionary turns these fields into string pairs.
/// </summary>
public class BoxGained {
	public int BoxAmount;
	public GachaBoxManager.eBoxType BoxType;
	public GachaBoxManager.eGainType GainType;
	public string GainDetail;
	public BoxGained(int inBoxAmount, GachaBoxManager.eBoxType inBoxType, GachaBoxManager.eGainType inGainType, string inGainDetail){
		BoxAmount = inBoxAmount;
		BoxType = inBoxType;
		GainType = inGainType;
		GainDetail = inGainDetail;
	}

	public Dictionary<string,string> asDictionary(){
		return new Dictionary<string, string>{ { "BoxAmount", BoxAmount.ToString() }, { "BoxType", BoxType.ToString() },{ "GainType", GainType.ToString() },{ "GainDetail", GainDetail } };
	}
}
