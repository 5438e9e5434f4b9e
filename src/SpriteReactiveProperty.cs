using UnityEngine;
using UniRx;

/// <summary>
/// A concrete, serializable ReactiveProperty holding a Sprite.
/// </summary>
[System.Serializable]
public class SpriteReactiveProperty : ReactiveProperty<Sprite>
{
	public SpriteReactiveProperty() : base() { }
}
