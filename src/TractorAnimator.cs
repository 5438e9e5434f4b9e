/*
 * Plays the harvest finale: Start keeps the latest next-heritage value from GameService,
 * AnimationStartEvent shows it and arms a 2.5 second timer that Update counts down, and a
 * coroutine spawns coin particles toward the seed UI until the timer runs out, then resets the
 * animations and tells HarvestManager the harvest animation ended.
 */
using System.Collections;
using System.Collections.Generic;
using Big;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;

public class TractorAnimator : MonoBehaviour {
    [Inject]
    private GameService game;

    [Inject]
    protected readonly GameInstantiator instantiator;

    public GameObject CollectParticles;
    public DynamicClip tractorBounceClip;
    public DynamicAudioSource EventAudio;

    public Animator SeedUIAnimator;
    public Text RollingProfitText;

    public HarvestPostEventUIAnim UIAnim;
    public HarvestManager HM;

    private Animator m_tractorAnimator;

    private BigDouble m_maxProfitRollValue;

    private float m_timer;

  private float m_pitchIncrement = 0.25f;
  private int m_maxPitchIncrements = 10;

  void Start() {
        m_tractorAnimator = gameObject.GetComponent<Animator>();
        game.NextHeritageObs().Subscribe(value =>
        {
            m_maxProfitRollValue = value;
        }).AddTo(this);
    }

    void Update() {
        if (m_timer > 0) {
            m_timer -= Time.deltaTime;
        }
    }

    public void PlayTractorBounceClip() {
        tractorBounceClip.Play();
    }

    public void AnimationStartEvent() {
        RollingProfitText.text = BigString.ToString(m_maxProfitRollValue,2);
        RollingProfitText.gameObject.SetActive(true);

        // With spawn gaps of 0.01 to 0.1 seconds this gives roughly 25 to 250 particles.
        m_timer = 2.5f;
        m_tractorAnimator.SetTrigger("TractorSeedBounce");
        UIAnim.AnimationStartEvent();
        StartCoroutine(SlerpParticlesToUI());
    }

    IEnumerator SlerpParticlesToUI() {
        while (m_timer > 0) {
            var clone = instantiator.Instantiate(CollectParticles);
            // Parented under the UI with local values kept, and left inactive before being handed
            // to SlerpParticle with both end positions, 0.5, the seed animator and the Coinhit
            // name.
            clone.transform.SetParent(game.UI.transform, false);
            clone.SetActive(false);

            clone.GetComponent<SlerpParticle>().SlerpParticlesToUI(gameObject.transform.position, SeedUIAnimator.gameObject.transform.position, 0.5f, SeedUIAnimator, "Coinhit", false);

            // Pitch climbs 0.25 per coin, capped at 2.5.
            EventAudio.source.pitch = Mathf.Min(EventAudio.source.pitch + m_pitchIncrement, m_pitchIncrement * m_maxPitchIncrements);
            EventAudio.Play();
            var time = UnityEngine.Random.Range(0.01f, 0.1f);
            yield return new WaitForSeconds(time);
        }

        m_tractorAnimator.SetTrigger("TractorSeedIdle");
        RollingProfitText.gameObject.SetActive(false);
        UIAnim.AnimationEndEvent();
        HM.HarvestEndAnimationEnd();
        yield return null;
    }
}
