/*
 * Runs friend farmer visits, in which one friend at a time arrives by boat, hands hearts to a plot
 * and leaves. Newly added friends go to the front of m_queue and are served first, and their
 * hearts show at once in whichever view is open. When the queue is empty, a random friend from a
 * random plot visits after a longer wait. m_friendInWorld guards the single visit: it is set
 * before each visit starts and cleared when the EnterWorld coroutine ends, which picks the next
 * visitor. Start also builds one panel item per plot.
 */
using System.Collections;
using UnityEngine.UI;
using UnityEngine;
using System.Collections.Generic;
using System;
using UniRx;
using System.Linq;
using Zenject;

public class FriendFarmerManager : MonoBehaviour {
    [Inject]
    GameService game;
    [Inject]
    protected readonly GameInstantiator instantiator;


    public GameObject FriendFarmerPanelItem;
    public Transform FriendFarmerPanelTransform;
    public Animator BoatAnimator;
    public Animator CharacterAnimator;

    /// <summary>
    /// Pairs of friend id and plot name; inserts and removals both use index 0, so the newest entry
    /// is served first.
    /// </summary>
    ReactiveCollection<Tuple<string, string>> m_queue = new ReactiveCollection<Tuple<string, string>>();
    ReactiveProperty<bool> m_friendInWorld = new ReactiveProperty<bool>(false);
    System.Collections.Generic.Dictionary<string, FriendPanelItem> m_menuItems = new System.Collections.Generic.Dictionary<string, FriendPanelItem>();

    private void Start()
    {

        // Starts a visit when the queue gains entries while no friend is out; the flag check makes
        // queued friends wait for the current visit to end.
        m_queue.ObserveCountChanged().Where(count => count > 0).Where(_ => !m_friendInWorld.Value).Subscribe(_ => SetNextFriendID()).AddTo(this);
        m_queue.ObserveAdd().Subscribe(_ => OnNewFriendAdded()).AddTo(this);

        // The property pushes its current false on subscribe, so a visit is chosen at Start and
        // again each time a visit ends.
        m_friendInWorld.Where(inWorld => !inWorld).Subscribe(_ => SetNextFriendID()).AddTo(this);

        foreach (KeyValuePair<string, GameObject> plot in game.Plots)
        {
            PlotManager pm = plot.Value.GetComponent<PlotManager>();
            MakeFriendFarmerPanelObject(plot.Key, pm);
            // Only ids the player still has are queued.
            pm.State.FriendFarmers.ObserveAdd().Select(e => e.Value).Where(s => game.Player.FriendFarmers.ContainsKey(s)).Subscribe(s => {
                m_queue.Insert(0, new Tuple<string, string>(s, pm.Data.Name));
            }).AddTo(this);

        }
    }

    void OnNewFriendAdded() {

        // Reads the queue head, which is where new entries are inserted.
        if (m_queue.Count > 0) {
            string plotName = m_queue[0].Item2;
            SpawnHeartParticles(plotName);
        }
    }

    public void SpawnHeartParticles(string plotName) {

        // Hearts go to the plot's item in the open panel, or else to the plot in the world; the
        // lookups throw for a plot name that has no item.
        if (game.UI.FriendFarmerToggle.isOn) {
            m_menuItems[plotName].EmitHeartParticles();
        }
        else if (game.UI.PlantToggle.isOn) {
            game.UI.UpgradeMenuItems[plotName].EmitHeartParticles();
        }
        else {
            game.Plots[plotName].GetComponent<PlotManager>().EmitHeartParticles();
        }

    }

    public void MakeFriendFarmerPanelObject(string name, PlotManager pm)
    {
        var g = instantiator.Instantiate(FriendFarmerPanelItem);
        g.transform.SetParent(FriendFarmerPanelTransform, false);
        g.name = "friendFarmerItem_" + name;

        // The FriendPanelItem sits on a child named parent; SetupPanel runs here, before the
        // item's Start reads the plot, and Add throws on a repeated plot name.
        FriendPanelItem item = g.transform.FindChild("parent").gameObject.GetComponent<FriendPanelItem>();
        item.SetupPanel(pm);
        m_menuItems.Add(name, item);
    }

    void SetNextFriendID()
    {
        // Total friends across all plots; if nothing is queued and this is 0, no visit starts and
        // m_friendInWorld stays false until something is queued.
        int count = 0;
        foreach (KeyValuePair<string, GameObject> plot in game.Plots)
        {
            PlotManager pm = plot.Value.GetComponent<PlotManager>();
            if (pm.State.FriendFarmers.Count > 0)
            {
                count += pm.State.FriendFarmers.Count;
            }
        }
        // The head's values are read before removal, and the flag is set first so the count change
        // from RemoveAt does not start a second visit.
        if (m_queue.Count > 0)
        {
            m_friendInWorld.Value = true;
            StartCoroutine(EnterWorld(m_queue[0].Item1, m_queue[0].Item2));
            m_queue.RemoveAt(0);
        }
        else if (count > 0)
        {
            m_friendInWorld.Value = true;

            List<PlotManager> plotsWithFriends = new List<PlotManager>();
            foreach (KeyValuePair<string, GameObject> plot in game.Plots)
            {
                PlotManager pm = plot.Value.GetComponent<PlotManager>();
                if (pm.State.FriendFarmers.Count > 0)
                {
                    plotsWithFriends.Add(pm);
                }
            }

            if (plotsWithFriends.Count() == 0) {
                return;
            }

            // Range with int arguments excludes its upper bound, so both indexes stay in range.
            PlotManager chosenPlot = plotsWithFriends.ElementAt(UnityEngine.Random.Range(0, plotsWithFriends.Count));
            string id = chosenPlot.State.FriendFarmers.ElementAt(UnityEngine.Random.Range(0, chosenPlot.State.FriendFarmers.Count));
            StartCoroutine(EnterWorld(id, chosenPlot.Data.Name, 5f, 10f));
        }
    }

    IEnumerator EnterWorld(string id, string plotName, float waitMin = 0f, float waitMax = 1f)
    {
        if (game.Player.FriendFarmers.ContainsKey(id))
        {
            PlotManager pm = game.Plots[plotName].GetComponent<PlotManager>();

            FriendFarmer f = game.Player.FriendFarmers[id];
            Sprite s = null;
            // Only a 120 by 120 picture becomes a sprite; any other picture leaves the character
            // with a null sprite.
            if (f.ProfilePicture != null && f.ProfilePicture.height == 120 && f.ProfilePicture.width == 120)
            {
                Texture2D t = f.ProfilePicture;
                s = Sprite.Create(t, new Rect(0, 0, 120, 120), new Vector2(.5f, .5f));
            }
            FriendFarmerCharacter ffc = CharacterAnimator.gameObject.GetComponent<FriendFarmerCharacter>();
            ffc.SetupCharacter(pm, s);

            // After this random wait, the scripted part takes 8.2 seconds: 2.2 + 1.5 + 1 + 1.5 +
            // 2.
            yield return new WaitForSeconds(UnityEngine.Random.Range(waitMin, waitMax));
            BoatAnimator.SetTrigger("BoatEntry");
            yield return new WaitForSeconds(2.2f);
            CharacterAnimator.SetTrigger("friendEntry");
            yield return new WaitForSeconds(1.5f);

            // A locked plot gets no hearts, but the visit still plays.
            if (!pm.State.Locked.Value) {
                ffc.SpawnHeart();
            }

            yield return new WaitForSeconds(1f);
            CharacterAnimator.SetTrigger("friendExit");
            yield return new WaitForSeconds(1.5f);
            BoatAnimator.SetTrigger("BoatExit");
            yield return new WaitForSeconds(2f);
            // Clearing the flag fires the subscription from Start, which picks the next visitor.
            m_friendInWorld.Value = false;
        }
        else
        {
            // A friend let go meanwhile makes no visit; the next one is picked after the same wait.
            yield return new WaitForSeconds(UnityEngine.Random.Range(waitMin, waitMax));
            m_friendInWorld.Value = false;
        }
    }

    public void SalariestNotPaid()
    {
        // Ids still queued become unknown after this, so their EnterWorld calls take the no-visit
        // branch.
        game.Player.FriendFarmers.Clear();
        foreach (KeyValuePair<string, GameObject> plot in game.Plots)
        {
            PlotManager pm = plot.Value.GetComponent<PlotManager>();
            pm.State.FriendFarmers.Clear();
        }
        game.Player.PayDayTimer.Value = -1;
        game.UI.PayDayButton.SetActive(false);
    }
}
