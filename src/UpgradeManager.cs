/*
 * Drives one plot's purchase panel. SetupPanel must hand it a PlotManager before Start runs,
 * because Start reads the plot's data to load the particle material and plant UI prefab. Start
 * then binds the plot's reactive price, production amount and lock state, plus the player's money,
 * to the button, the texts and the panel's visibility. Once the pointer enters the buy button, a
 * per-frame ButtonHeld loop buys at an accelerating rate and raises the click pitch, and
 * RemoveSelection resets that loop.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Zenject;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using Big;

/// <summary>
/// Pairs a menu name with the reason it was left, for use as a string dictionary under the keys
/// "Dialog" and "ExitReason".
/// </summary>
public class MenuExit
{
    public String menu;
    public String exitReason;
    public MenuExit(String menu, String exitReason)
    {
        this.menu = menu;
        this.exitReason = exitReason;
    }
    public Dictionary<string, string> asDictionary()
    {
        return  new Dictionary<string, string>{
            {"Dialog", menu},
            {"ExitReason", exitReason}
        };
    }
}

public class UpgradeManager : UIBehaviour
{
    [Inject] GameService game;
    [Inject] protected readonly GameInstantiator instantiator;

    public Slider m_milestoneSlider;
    public Button m_addStackButton;
    public Text m_addToStackPrice;
    public Text m_growingAmountText;
    public ParticleSystem AddToProductionParticles;
    public Transform PlantUIImageTransform;
    public ParticleSystem HeartParticles;

    private PlotManager m_plotManager;

    /// <summary>
    /// Pitch rises 0.15 per repeat buy and is capped at 0.15 × 15 = 2.25, and RemoveSelection drops
    /// it back to 1.
    /// </summary>
    private int m_startingPitch = 1;
    private float m_pitchIncrement = 0.15f;
    private int m_maxPitchIncrements = 15;
    /// <summary>
    /// Hold time, the held distance derived from it, and the distance at which the next buy fires
    /// all persist across frames until RemoveSelection resets them.
    /// </summary>
    private float m_buttonTimer;
    private float m_buttonDistance;
    private float m_nextButtonClickkDistance;
    private float m_buttonAcceleration;
    private float m_buttonClickkDistanceStep;
    public DynamicAudioSource m_Audio;

    void Start()
    {
        AddToProductionParticles.GetComponent<Renderer>().material = Resources.Load("Materials/" + m_plotManager.Data.Name + "_particle") as Material;
        GameObject plantUi = instantiator.Instantiate("PlantItems/plantUi" + m_plotManager.Data.Name);
        plantUi.transform.SetParent(PlantUIImageTransform, false);
        m_milestoneSlider.value = 0;
        m_buttonTimer = 0;
        // With acceleration 30 and step 2, distance = 30·t², so buys fire at t ≈ 0.26 s (2), 0.37
        // s (4) and 0.45 s (6), each one sooner than the last.
        m_buttonAcceleration = 30;
        m_buttonClickkDistanceStep = 2;
        m_buttonDistance = m_buttonClickkDistanceStep;
        m_nextButtonClickkDistance = m_buttonClickkDistanceStep;

        m_plotManager.StackPrice
          .Select(price => BigString.ToString(price, 2))
          .SubscribeToText(m_addToStackPrice)
          .AddTo(this);

        m_plotManager.State.ProductionAmount
          .Select(amount => amount.ToString())
          .SubscribeToText(m_growingAmountText)
          .AddTo(this);

        // The button is interactable only once the plot is unlocked and the player's money covers
        // the current stack price, and any change to money or price re-evaluates it.
        m_plotManager.State.Locked
          .Where(locked => !locked)
          .SelectMany(_ => game.Player.Money)
          .CombineLatest(m_plotManager.StackPrice, (money, stackPrice) => money >= stackPrice)
          .SubscribeToInteractable(m_addStackButton)
          .AddTo(this);

        m_plotManager.NextMileStoneObs()
          .Subscribe(cropsLeft =>
          {
              m_milestoneSlider.value = cropsLeft;
          })
          .AddTo(this);

        var boosterTypeObs =  m_plotManager.NextMileStone().Select(milestone => milestone.Booster.BoosterType);

        // Skip(1) ignores the value current at subscription, so particles burst only on later
        // changes.
        m_plotManager.State.ProductionAmount.Skip(1).Subscribe(_ =>
        {
            AddToProductionParticles.Emit(1);
        });

        // The whole panel is hidden while the plot is locked.
        m_plotManager.State.Locked
            .Select(l => !l)
            .Subscribe(enabled =>
            {
                gameObject.SetActive(enabled);
            })
            .AddTo(this);

      // A hold ends on pointer exit or on the first frame the panel is no longer active in the
      // hierarchy.
      var panelDeactivated = Observable.EveryUpdate().Select(_ => gameObject.activeInHierarchy).Where(ac => !ac).Take(1);
      var exits = m_addStackButton.OnPointerExitAsObservable().Select(_ => false).Merge(panelDeactivated);
      // Each pointer enter starts a fresh per-frame stream that calls ButtonHeld until one of
      // those exits fires.
      var starts = m_addStackButton.OnPointerEnterAsObservable().SelectMany(_ => Observable.EveryUpdate().TakeUntil(exits));

      starts.Subscribe(_ => ButtonHeld()).AddTo(this);
    }

    private string formatSeconds(float seconds)
    {
        TimeSpan elapsed = TimeSpan.FromSeconds(seconds);
        int elapsedHours = (int)elapsed.TotalHours;

        string hoursStr = elapsedHours > 0 ? string.Format("{0}h", elapsedHours) : string.Empty;
        string minutesStr = (elapsedHours > 0 || elapsed.Minutes > 0) ? string.Format("{0}m", elapsed.Minutes) : string.Empty;
        string secondStr = Math.Max(0, elapsed.Seconds) + "s";

        return hoursStr + minutesStr + secondStr;
    }

    public void SetupPanel(PlotManager pm)
    {
        m_plotManager = pm;
    }

    public void EmitHeartParticles()
    {
        HeartParticles.Play();
    }

    public void ButtonHeld()
    {
        m_buttonTimer += Time.deltaTime;
        m_buttonDistance = m_buttonAcceleration * Mathf.Pow(m_buttonTimer, 2);
        // At most one buy fires per frame, and the threshold moves up one step each time, so fast
        // frames cannot skip ahead.
        if (m_buttonDistance >= m_nextButtonClickkDistance)
        {
            // The pitch is raised before the buy so that the sound played in AddToStack uses the
            // new pitch.
            m_Audio.source.pitch = Math.Min(m_Audio.source.pitch + m_pitchIncrement, (m_pitchIncrement * m_maxPitchIncrements));
            AddToStack();
            m_nextButtonClickkDistance += m_buttonClickkDistanceStep;
        }
    }

    /// <summary>
    /// Acts only when something is selected, which AddToStack ensures after a purchase, and it
    /// resets pitch and timing so the next hold starts slow again.
    /// </summary>
    public void RemoveSelection()
    {
        if (EventSystem.current.currentSelectedGameObject)
        {
            m_Audio.source.pitch = m_startingPitch;
            m_buttonTimer = 0;
            m_buttonDistance = m_buttonClickkDistanceStep;
            m_nextButtonClickkDistance = m_buttonClickkDistanceStep;
            EventSystem.current.SetSelectedGameObject(null);
        }
    }

    public void AddToStack()
    {

        // Checking interactable stops repeat buys once money falls below the price, even while the
        // hold loop keeps running.
        if (m_addStackButton.interactable == true)
        {
            m_Audio.Play();
            // Selecting the button is what lets RemoveSelection later see that a purchase happened
            // and reset the hold.
            EventSystem.current.SetSelectedGameObject(m_addStackButton.gameObject);
            game.BuyProductionStack(m_plotManager);
        }

    }
}
