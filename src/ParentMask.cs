/*
 * Crops a shared sprite so that this child image shows only the part of the picture lying under
 * its own rectangle inside its parent. Awake caches both RectTransforms and subscribes to
 * sourceTexture. Each non-null sprite pushed there is turned by CreateSprite into a new sprite cut
 * from the same texture, and that sprite is assigned to the Image. Sizes and position are read
 * when the sprite arrives, so a later layout change does not re-crop.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class ParentMask: MonoBehaviour  {
   public SpriteReactiveProperty sourceTexture = new SpriteReactiveProperty();
   private RectTransform parentTransform;
   private RectTransform myTransform;

   private void Awake() {
      myTransform = GetComponent<RectTransform>();
      parentTransform = transform.parent.GetComponent<RectTransform>();
      var myImage = GetComponent<Image>();
      sourceTexture
         .Where(t => t != null)
         .Subscribe(s => {
            myImage.sprite = CreateSprite(s);
         })
         .AddTo(this);
   }

   public Sprite CreateSprite(Sprite source) {
      var sourceRect = source.rect;
      
      // Child-to-parent size ratios scale the crop. For example, a child 100 wide in a parent 400
      // wide, with a 512-wide source, gives a crop 128 pixels wide.
      float wRatio = myTransform.sizeDelta.x / parentTransform.sizeDelta.x;
      float hRatio = myTransform.sizeDelta.y / parentTransform.sizeDelta.y;

      var sourceW = sourceRect.width;
      var sourceH = sourceRect.height;

      var textureW = source.texture.width;
      var textureH = source.texture.height;

      var rect = new Rect();
      rect.width = wRatio * sourceW;
      rect.height = hRatio * sourceH;

      var parentRect = parentTransform.rect;
      var pivot = myTransform.pivot;

      // The offset of the child's own left or bottom edge from the parent's becomes a fraction of
      // the parent's size, is scaled to source pixels, and is added to the sprite's own origin in
      // the texture.
      rect.x = sourceRect.x + (myTransform.localPosition.x - parentRect.x - pivot.x * myTransform.rect.width) / parentRect.width * sourceW;
      rect.y = sourceRect.y + (myTransform.localPosition.y - parentTransform.rect.y - pivot.y * myTransform.rect.height) / parentRect.height * sourceH;

      // These clamps keep the origin inside the texture, and the next lines shrink the size so the
      // crop cannot run past the texture's far edge.
      rect.x = Mathf.Max(0, Mathf.Min(rect.x, textureW));
      rect.y = Mathf.Max(0, Mathf.Min(rect.y, textureH));

      rect.width = Mathf.Min(textureW - rect.x, rect.width);
      rect.height = Mathf.Min(textureH - rect.y, rect.height);

      // The new sprite has a centred pivot and 128 pixels per unit.
      return Sprite.Create(source.texture, rect, new Vector2(0.5f, 0.5f), 128f);
   }
}
