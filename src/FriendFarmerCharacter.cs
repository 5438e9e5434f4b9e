/*
 * Shows a friend's picture on the visiting character and sends a heart particle from the character
 * to the ingredient of the plot it visits.
 */
using UnityEngine.UI;
using UnityEngine;
using UniRx;
using Zenject;

//Friend Farmer Character to run across the screen and give players heart particles
public class FriendFarmerCharacter : MonoBehaviour
{
    public Image ProfilePicture;
    public FriendFarmerManager m_ffm;
    public GameObject HeartParticle;
    public Transform Position;
    public Transform ParticleParent;

    [Inject]
    GameService game;
    [Inject]
    protected readonly GameInstantiator instantiator;

    private PlotManager m_pm;

    /// <summary>
    /// Must run before SpawnHeart, which reads the plot from m_pm.
    /// </summary>
    public void SetupCharacter(PlotManager pm, Sprite s)
    {
        m_pm = pm;
        ProfilePicture.sprite = s;
    }

    public void SpawnHeart()
    {
        SlerpParticlesToWorld(HeartParticle, m_pm.m_ingredient.transform, m_pm.Data.Name);
    }

    void SlerpParticlesToWorld(GameObject particle, Transform t, string plotName)
    {
        // The copy is parented under ParticleParent and left inactive; SlerpParticle gets the
        // start and target positions, the plot name and the manager.
        GameObject particles = instantiator.Instantiate(particle);
        particles.transform.SetParent(ParticleParent, false);
        particles.SetActive(false);
        var slerpParticle = particles.GetComponent<SlerpParticle>();
        slerpParticle.SlerpHeartParticles(Position.position, t.position, 0.5f, plotName, m_ffm, false);

    }
}
