using UnityEngine;
using UnityEngine.UI;
using Zenject;
using UniRx;
using System.Linq;

public class CardManager : MonoBehaviour 
{
	[Inject]
	private GameInstantiator instantiator;

	[Inject]
	private GameService game;

	[Inject]
	private GachaService gacha;

	public GameObject BgMask;
	public GameObject FgMask;
	public GameObject Background;
	public GameObject Foreground;
	public GameObject Grid;
	public GameObject IngredientImage;
	public CardData data;

	/**
	 * Removes all children from the parent gameobject
	 * and replaces them with the instance of the template asset at the given path.
	 * 
	 * returns the new instanciated child
	 */
	private GameObject SetAsOnlyChild (GameObject parent, string name)
	{
		foreach( Transform child in parent.transform)
		{
			RXExt.DestroyAndNotify( child.gameObject);
		}
		GameObject newChild = instantiator.Instantiate( name);
		newChild.transform.SetParent( parent.transform, false);
		newChild.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
		return newChild;
	}

	/**
	 *  Registers a subscribtion for card-level changes which adjusts the background
	 *  pictures, the grid-positions and the piece-graphics. Furthermore, watches the
	 *  set of collected pieces and enables the appropriate masks
	 */
	public void Init()
	{
		string resource = "FarmMastery/CropImages/cropImage"+data.IngredientName;
		SetAsOnlyChild( IngredientImage, resource);
		data.AchievedLevel
			.Select( l => "FarmMastery/Backgrounds/background"+l)
			.DistinctUntilChanged()
			.Subscribe( name => SetAsOnlyChild( Background, name))
			.AddTo( this);
		data.AchievedLevel
			.Select( l => "FarmMastery/Backgrounds/foreground"+l)
			.DistinctUntilChanged()
			.Subscribe( name => SetAsOnlyChild( Foreground, name))
			.AddTo( this);
		data.CardLevels // grids can change anytime
			.Select( l => ToMaskName(l))
			.Subscribe( name => SetAsOnlyChild( Grid, "FarmMastery/Grids/" + name))
			.AddTo( this);
		data.UnlockedPieces
			.ObserveCountChanged(true)
			.Select( c => c > 0 || data.CardLevels.Value == CardLevel.Locked)
			.DistinctUntilChanged()
			.Subscribe( showGrid => Grid.SetActive( showGrid))
			.AddTo( this);
			
		var bgMask = data.CardLevels
			.Select( level => ChangeMasks( BgMask, level, "Bg"))
			.ToReactiveProperty();
		var fgMask = data.CardLevels
			.Select( level => ChangeMasks( FgMask, level, "Fg"))
			.ToReactiveProperty();
		var pieces = data.UnlockedPieces.ObserveCountChanged(true); // pieces can collect anytime
		bgMask.CombineLatest( pieces, (mask,_) => mask)
			.Where( _ => data.CardLevels.Value != CardLevel.Locked)
			.Subscribe( m => SetMasks( m, true))
			.AddTo( this);
		fgMask.CombineLatest( pieces, (mask,_) => mask)
			.Subscribe( m => SetMasks( m, data.CardLevels.Value != CardLevel.Locked))
			.AddTo( this);
			
		data.AchievedLevel.CombineLatest( data.PlatinumLevels, (l,pl) => gacha.BonusPercentage( data))
			.Subscribe( bonus => SetupBadge( bonus))
			.AddTo( this);
	}

	public void SetupBadge( int bonusPercent)
	{
		if( bonusPercent > 0) {
			string resource = "FarmMastery/puzzleBonusBadge";
			GameObject badgeObj = instantiator.Instantiate( resource);
			Transform old = Background.transform.parent.FindChild("puzzleBonusBadge(Clone)");
			if( old != null) {
				Destroy( old.gameObject);
			}
				
			badgeObj.transform.SetParent(  Background.transform.parent, false);
			badgeObj.transform.Find("bonusAmount").gameObject.GetComponent<UnityEngine.UI.Text>().text = "+"+bonusPercent+"%";
		}
	}	
	
	/**
	 * Enalces the given maskObject and instanciates the appropriate mask asset on it.
	 * It assumes that the maskObject was a child of a grid-object that was instanciated.
	 * Furthermore, it replaces all masks of the grid once the correct mask is instanciated.
	 */
	public GameObject ChangeMasks (GameObject maskObject, CardLevel level, string pieceType)
	{
		GameObject grid = SetAsOnlyChild( maskObject, ToGridName(level));
		string maskName = "FarmMastery/Pieces/piece" + pieceType + level;
		foreach( Transform maskedPiece in grid.transform) 
		{
			SetAsOnlyChild( maskedPiece.gameObject, maskName);
		}
		return grid;
	}

	/** creates a grid-name suitable for the puzzle-card's current level */
	public string ToGridName (CardLevel level)
	{
		return "FarmMastery/Grids/" + ToMaskName( level) + "Positions";
	}

	/** creates a mask-name suitable for the puzzle-card's current level */
	public string ToMaskName (CardLevel level)
	{
		int gridSize = gacha.cardGridSize (level);
		return "puzzleGrid" + gridSize + "x" + gridSize;
	}

	/** 
	 * Watches the card's set of acquired pieces to hide the mask of the respecticve 
	 * tile underneath. Since this trivial case must also work in the miss-card without
	 * knowledge of global card-state it is implemented here and not in an enlosing mvc-component 	 */
	public void SetMasks (GameObject masks, bool unlockedEnables = true)
	{
		Enumerable.Range( 0, masks.transform.childCount)
			.Select( i => new { index = i, enabled = data.UnlockedPieces.Contains( i) == unlockedEnables })
			.ToList()
			.ForEach( p => {
				Transform t = masks.transform.GetChild( p.index);
				t.gameObject.SetActive( p.enabled);
			});
	}
}
