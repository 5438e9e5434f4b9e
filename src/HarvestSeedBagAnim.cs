/*
 * Drives the seed-bag part of the harvest animation. A counter rolls from 0 toward the seeds the
 * next prestige grants and jumps by an equal share at each seed hit, while a sound plays at rising
 * pitch. Start keeps the target updated from NextHeritageObs, which must have emitted before
 * AnimationStartEvent sets the roll speed.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Big;
using Zenject;

//seed bag animation for the harvest event
public class HarvestSeedBagAnim : MonoBehaviour
{
    [Inject]
    private GameService game;

    [Inject]
    protected readonly GameInstantiator instantiator;

    public HarvestManager HM;
    public GameObject CollectParticles;
    public DynamicClip EventEndClip;

    public DynamicAudioSource EventAudio;

    //UI roll animation
    public Text RollingProfitText;
    private bool m_rollText;

    private BigDouble m_maxProfitRollValue;
    private float m_startingPitch = 0.5f;
    private float m_pitchIncrement = 0.25f;
    private int m_maxPitchIncrements = 10;

    private BigDouble m_textRollSpeed = 1;
    private BigDouble m_profitRollValue = 0;
    private BigDouble m_profitStepValue = 0;

    void Start()
    {
        game.NextHeritageObs().Subscribe(value => m_maxProfitRollValue = value).AddTo(this);
    }

    // [Animation Start] - [Reset pitch / Play sound effects]
    public void SpawnCoinParticles()
    {
        // Pitch restarts at 0.5, and the coroutine raises it by 0.25 per play up to 2.5, reached
        // on the eighth of 25 plays.
        EventAudio.source.pitch = m_startingPitch;
        StartCoroutine(SpawnParticles());
    }

    // [Update] - [Handle UI updates during the animation]
    void Update()
    {
        // [Update Coin UI] ------------------------------------------
        if (m_rollText)
        {
            m_profitRollValue = m_profitRollValue + m_textRollSpeed * Time.deltaTime;

            // Clamped each frame to the target, which also pulls back a hit step that overshot.
            m_profitRollValue = m_profitRollValue < m_maxProfitRollValue ? m_profitRollValue : m_maxProfitRollValue;

            RollingProfitText.text = BigString.ToString(m_profitRollValue);
        }
        // ------------------------------------------ [Update Coin UI]
    }
    // [Animation Start]
    public void AnimationStartEvent()
    {
        m_rollText = true;
        RollingProfitText.text = "0";
        m_profitRollValue = 0;

        // Half the target per second, so rolling alone reaches it in about 2 s.
        m_textRollSpeed = m_maxProfitRollValue / 2;
    }
    // [Animation End]
    public void AnimationEndEvent()
    {
        m_rollText = false;
        EventEndClip.Play();
    }

    // [Play Sound]
    private IEnumerator SpawnParticles()
    {
        for (int i = 0; i < 25; i++)
        {
            EventAudio.source.pitch = Mathf.Min(EventAudio.source.pitch + m_pitchIncrement, m_pitchIncrement * m_maxPitchIncrements);
            EventAudio.Play();

            yield return new WaitForSeconds(UnityEngine.Random.Range(0.01f, 0.1f));
        }

        yield return null;
    }

    // [Hit Animation]
    public void SeedHitAnimationEvent()
    {
        //calculate & set new value for seeds
        m_profitStepValue = m_maxProfitRollValue / game.UnlockedPlots.Count;
        // Each hit adds the target divided by the number of unlocked plots; for example, 600 seeds
        // over 6 plots adds 100 per hit.
        m_profitRollValue = m_profitRollValue + m_profitStepValue;
        RollingProfitText.text = BigString.ToString(m_profitRollValue);

        EventAudio.Play();
    }
}
