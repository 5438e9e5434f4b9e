/*
 * Drives one plot's row in the friend farmer panel: it shows the plot's plant image and friend
 * count, hides the row while the plot is locked, and swaps the add button for a max-reached text
 * at the per-plot limit.
 */
using UnityEngine.UI;
using UnityEngine;
using System;
using UniRx;
using System.Linq;
using Zenject;
public class FriendPanelItem : MonoBehaviour
{
    [Inject]
    GameService game;
    [Inject]
    protected readonly GameInstantiator instantiator;

    PlotManager m_plotManager;
    [Inject]
    FacebookService m_fs;
    public Text FriendAmount;
    public Transform PlantUIImageTransform;
    public ParticleSystem AddaFriendParticles;
    public Button PlusButton;
    public Text AddText;

    public Text MaxReachedText;

    /// <summary>
    /// SetupPanel must have run first, since every step here reads m_plotManager.
    /// </summary>
    void Start() {

        var plantUi = instantiator.Instantiate("PlantItems/plantUi" + m_plotManager.Data.Name);
        plantUi.transform.SetParent(PlantUIImageTransform, false);

        m_plotManager.State.FriendFarmers.ObserveCountChanged(notifyInitialValue: true).SubscribeToText(FriendAmount).AddTo(this);

        m_plotManager.State.Locked.Select(l => !l).Subscribe(enabled => gameObject.SetActive(enabled)).AddTo(this);

        // Example: with a limit of 3, a count of 3 gives false, so the button turns off, the add
        // text hides and the max text shows; DistinctUntilChanged skips repeated values.
        var amountInScope = m_plotManager.State.FriendFarmers.ObserveCountChanged(notifyInitialValue: true).Select(c => c < game.settings.MaxFriendFarmersPerPlot).DistinctUntilChanged();

        amountInScope.Subscribe(inScope => PlusButton.interactable = inScope).AddTo(this);
        amountInScope.Subscribe(inScope => AddText.gameObject.SetActive(inScope)).AddTo(this);
        amountInScope.Select(inScope => !inScope).Subscribe(maxedOut => MaxReachedText.gameObject.SetActive(maxedOut)).AddTo(this);
    }

    public void AddAFriend()
    {
        m_fs.onAddFriendFarmerClicked(m_plotManager);
    }

    public void EmitHeartParticles()
    {
        AddaFriendParticles.Play();
    }

    public void SetupPanel(PlotManager pm)
    {
        m_plotManager = pm;
    }
}
