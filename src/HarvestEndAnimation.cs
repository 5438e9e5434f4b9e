/*
 * Holds animation-event hooks for the end of the harvest, the two public ones empty, and a
 * coroutine that spawns coin particles with a rising sound.
 */
using System.Collections;
using UnityEngine;
using Zenject;

//animation events for the end of the harvest event
public class HarvestEndAnimation : MonoBehaviour
{
    [Inject]
    protected readonly GameInstantiator instantiator;

    public HarvestManager HarvestManager;
    public HarvestPostEventUIAnim HarvestPostEventUIAnim;

    //ingame
    public GameObject CollectParticles;
    public DynamicAudioSource EventAudio;

    private float m_pitchIncrement = 0.25f;
    private int m_maxPitchIncrements = 10;

    public void AnimationStart()
    {
    }
    public void AnimationEnd()
    {
    }

    // [Spawn New Coin Particles] | [Play Sound]
    private IEnumerator SpawnParticles()
    {
        // Spawns 25 particles at random points within a unit circle around (1, 1, 1) on the x/z
        // plane. Each one raises the pitch by 0.25, up to 2.5 (0.25 × 10), and waits 0.01 to 0.1
        // s.
        for (int i = 0; i < 25; i++)
        {
            //randomize particle position on x,z axis
            var rnd = Random.insideUnitCircle;
            Vector3 pos = new Vector3(1 + rnd.x, 1, 1 + rnd.y);

            //spawn
            instantiator.Instantiate(CollectParticles, pos, CollectParticles.transform.rotation);

            EventAudio.source.pitch = Mathf.Min(EventAudio.source.pitch + m_pitchIncrement, m_pitchIncrement * m_maxPitchIncrements);
            EventAudio.Play();

            yield return new WaitForSeconds(UnityEngine.Random.Range(0.01f, 0.1f));
        }

        yield return null;
    }
}
