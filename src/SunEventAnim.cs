/*
 * Runs the sun bonus event's closing sequence from animation events: the start event turns on a
 * counter that Update rolls up toward GameService.SunEventProfit, and the end event stops it,
 * plays a closing clip, stops the music and hides the event through the HUD's UIManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Big;
using UnityEngine.UI;
using Zenject;

public class SunEventAnim : MonoBehaviour {

    [Inject]
  private GameService game;

  [Inject]
  protected readonly GameInstantiator instantiator;

  public DynamicClip EventEndClip;
  public DynamicAudioSource BackgroundMusic;
  public DynamicAudioSource EventAudio;

  public Text RollingProfitText;

  private UIManager m_UI;


  private bool m_rollText;
  private float m_startingPitch = 0.5f;
  private float m_pitchIncrement = 0.25f;
  private int m_maxPitchIncrements = 10;

  private BigDouble m_textRollSpeed = 1;
  private BigDouble m_profitRollValue = 0;


  void Awake()
  {
    m_UI = GameObject.Find("HUD").GetComponent<UIManager>();
  }
  public void SpawnCoinParticles()
  {
    EventAudio.source.pitch = m_startingPitch;
  }

     void Update() {
    if (m_rollText) {
      m_profitRollValue += m_textRollSpeed * Time.deltaTime;
      m_profitRollValue = m_profitRollValue < game.SunEventProfit ? m_profitRollValue : game.SunEventProfit;
      RollingProfitText.text = BigString.ToString(m_profitRollValue, 2);
    }
  }

    public void AnimationStartEvent() {
        m_rollText = true;
        RollingProfitText.text = "0";
        m_profitRollValue = 0;
        // Half the total per second, so the counter fills in about two seconds: with 100 profit it
        // reads 50 after one second, then clamps at 100.
        m_textRollSpeed = game.SunEventProfit / 2;
  }

  public void AnimationEndEvent() {
    m_rollText = false;
    EventEndClip.Play();
    BackgroundMusic.Stop();
    m_UI.ToggleSunEvent(false);
  }

  public void StartAudio() {
        BackgroundMusic.Play();
    }

  IEnumerator SpawnParticles() {
    for (int i = 0; i < 25; i++) 
    {
      // Adds 0.25 per play, capped at 2.5, so from the 0.5 start it tops out after eight plays.
      EventAudio.source.pitch = Mathf.Min(EventAudio.source.pitch + m_pitchIncrement, m_pitchIncrement * m_maxPitchIncrements);
      EventAudio.Play();
      var t = UnityEngine.Random.Range(0.01f, 0.1f);
      yield return new WaitForSeconds(t);
    }
    yield return null;
  }
}
