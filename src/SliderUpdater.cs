/*
 * Drives a plot's progress slider. When ingredients are ready in under sliderSlideMinTime while a
 * farmer is present, it switches once to a scrolling fast fill, and the slider is left full.
 */
using UnityEngine;
using UniRx;
using UnityEngine.UI;

public class SliderUpdater : MonoBehaviour
{
	public PlotManager manager;
	public Slider m_slider;
	public float sliderSlideMinTime = 0.5f;
	public GameObject slowFill;
	public GameObject fastFill;

	public Material sliderFillMaterial;

	void Start ()
	{
		var fastTime = manager.IngredientReadyTime.Select(time => time < sliderSlideMinTime);
		var showArrows = fastTime.CombineLatest (manager.State.Farmer, (fast, hasFarmer) => fast && hasFarmer);
		var useFastProgressBar = showArrows
			.Where (useFast => useFast)
			.Take(1);
		
		useFastProgressBar.Subscribe (_ => {
			slowFill.SetActive(false);
			// Copying the material keeps the offset animation from changing the shared asset.
			sliderFillMaterial = new Material(sliderFillMaterial);
			fastFill.GetComponent<Image>().material = sliderFillMaterial;
			fastFill.SetActive(true);
		}).AddTo(this);

		useFastProgressBar
			.SelectMany (fr => Observable.EveryUpdate() )
			.Select(u => Time.time % 1)
			.Subscribe (offset => sliderFillMaterial.mainTextureOffset = new Vector2(-offset, 0))
			.AddTo(this);

		// After the switch, progress updates stop and the slider is set to 1.
		manager.PlotProgress.TakeUntil (useFastProgressBar).Concat (Observable.Return (1f))
			.Subscribe (progress => m_slider.value = progress)
			.AddTo(this);
	}
}
