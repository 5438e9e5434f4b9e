/*
 * Shows the golden version of each world object the player has unlocked and hides its normal
 * version. Start first maps each ObType name except None to its normal and golden scene objects.
 * It then applies the unlocks already in the player state. Finally it watches that list, so IDs
 * added later, such as by a gem purchase, swap at once.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using Zenject;

//class for swapping world objects with their golden versions
public class GoldenItemManager : MonoBehaviour
{
    [Inject]
    private GameService game;

    public GameObject m_normalDoghouse;
    public GameObject m_normalTractor;
    public GameObject m_normalOuthouse;
    public GameObject m_normalBird;
    public GameObject m_normalBoat;
    public GameObject m_normalSickle;

    public GameObject m_goldenDoghouse;
    public GameObject m_goldenTractor;
    public GameObject m_goldenOuthouse;
    public GameObject m_goldenBird;
    public GameObject m_goldenBoat;
    public GameObject m_goldenSickle;

    //dictionaries for faster look up
    private Dictionary<string, GameObject> m_goldenObjects;
    /// <summary>
    /// Both maps are keyed by the same six names, which must match the strings in the unlocked
    /// list; a name missing from them makes the lookups in Start throw.
    /// </summary>
    private Dictionary<string, GameObject> m_normalObjects;

    private void Start()
    {
        setupitemDictionaries();
        foreach (string item in game.Player.UnlockedGoldenItemIDs)
        {
            m_normalObjects[item].SetActive(false);
            m_goldenObjects[item].SetActive(true);
        }

        // Reacts only to additions, and the subscription is disposed along with this component.
        game.Player.UnlockedGoldenItemIDs.ObserveAdd().Select(n => n.Value).Subscribe(goldenItem =>
        {
            m_normalObjects[goldenItem].SetActive(false);
            m_goldenObjects[goldenItem].SetActive(true);
        }).AddTo(this);
    }

    /// <summary>
    /// Must run before anything reads the maps; Add throws if a name appears twice.
    /// </summary>
    private void setupitemDictionaries()
    {
        m_normalObjects = new Dictionary<string, GameObject>();
        m_goldenObjects = new Dictionary<string, GameObject>();

        m_normalObjects.Add(GemShopManager.ObType.Doghouse.ToString(), m_normalDoghouse);
        m_goldenObjects.Add(GemShopManager.ObType.Doghouse.ToString(), m_goldenDoghouse);

        m_normalObjects.Add(GemShopManager.ObType.Tractor.ToString(), m_normalTractor);
        m_goldenObjects.Add(GemShopManager.ObType.Tractor.ToString(), m_goldenTractor);

        m_normalObjects.Add(GemShopManager.ObType.Outhouse.ToString(), m_normalOuthouse);
        m_goldenObjects.Add(GemShopManager.ObType.Outhouse.ToString(), m_goldenOuthouse);

        m_normalObjects.Add(GemShopManager.ObType.Bird.ToString(), m_normalBird);
        m_goldenObjects.Add(GemShopManager.ObType.Bird.ToString(), m_goldenBird);

        m_normalObjects.Add(GemShopManager.ObType.Boat.ToString(), m_normalBoat);
        m_goldenObjects.Add(GemShopManager.ObType.Boat.ToString(), m_goldenBoat);

        m_normalObjects.Add(GemShopManager.ObType.Sickle.ToString(), m_normalSickle);
        m_goldenObjects.Add(GemShopManager.ObType.Sickle.ToString(), m_goldenSickle);
    }
}
