/*
 * Keeps a shop list of the next UpgradesShown unowned upgrades, plus one quick-buy slot, in step
 * with the owned collection UpgradeItems. When an upgrade is added, its row destroys itself and
 * the next unowned upgrade from AllUpgrades is appended, so the list stays full. One frame after
 * every count change, UpgradeMgrs is rebuilt by rescanning the container's children. The quick
 * slot is swapped for the first unowned upgrade on every count change. UpgradeItems, AllUpgrades,
 * the containers and QuickUpgradeItem must be set before Initialize runs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using UniRx;
using System.Linq;
using System;

class UpgradeDelegate : IInitializable
{
    public GameInstantiator instantiator;

    public GameObject root;
	/// <summary>
	/// Rebuilt from UpgradeContainer's children each time UpgradeMgrsChange notifies.
	/// </summary>
	public ReactiveProperty<List<CashUpgradeItemMgr>> UpgradeMgrs;

    /// <summary>
    /// Starts at true, so UpgradeMgrs gets a first scan as soon as it is created.
    /// </summary>
    public ReactiveProperty<Boolean> UpgradeMgrsChange = new ReactiveProperty<Boolean>(true);

    public GameObject CashUpgradeItem;
	public GameObject UpgradeContainer;
	public GameObject QuickUpgradeItem;

    public int UpgradesShown;

    public ReactiveCollection<UpgradeItem> UpgradeItems;
    public List<UpgradeItem> AllUpgrades;

	public void Initialize()
	{
		InitializeUpgrades ();
		InitializeQuickUpgrade ();
	}

	private List<CashUpgradeItemMgr> mgrs (GameObject container) {
		List<CashUpgradeItemMgr> toReturn = new List<CashUpgradeItemMgr>();
		foreach (Transform child in container.transform) {
			toReturn.Add(child.gameObject.GetComponent<CashUpgradeItemMgr> ());
		}
		return toReturn;
	}
		
	public void InitializeUpgrades()
	{
        UpgradeMgrs =
            (from c in UpgradeMgrsChange
             select mgrs(UpgradeContainer)).ToReactiveProperty();

        // Each add lets one more upgrade fall inside the shown window, and the last entry of the
        // new window is the one not yet on screen; it is null once fewer than UpgradesShown
        // upgrades are left unowned, as they are all on screen already.
        UpgradeItems.ObserveAdd()
			.Select(e => nextNotOwnedUpgradesList().ElementAtOrDefault(UpgradesShown - 1))
          	.Where(e => e != null)
			.Subscribe(nxt => {
				createListUpgradeItem(nxt);
			}).AddTo(root);

        // Passing true also fires for the current count at start. Switch restarts the one-frame
        // wait on each change, so several changes in one frame cause a single rescan after the
        // rows have been swapped.
        UpgradeItems.ObserveCountChanged(true)
		    .Select(i => Observable.NextFrame())
		    .Switch()
			.Subscribe(_ => {
				UpgradeMgrsChange.SetValueAndForceNotify(true);
			}).AddTo(root);

		foreach (var item in nextNotOwnedUpgrades()) {
			createListUpgradeItem(item.Value);
		}
	}

    private GameObject createListUpgradeItem(UpgradeItem item)
    {
        GameObject clone = createCashUpgradeItem(item);
        clone.name = "UpgradeItem_" + item.id;

        // The row removes itself once its own upgrade is added to UpgradeItems; AddTo ties this
        // subscription to the row's lifetime.
        UpgradeItems.ObserveAdd()
            .Where(e => e.Value.id == item.id)
            .Subscribe(_ =>
                {
                    clone.DestroyAndNotify();
                }
            ).AddTo(clone);

        return clone;
    }

	private GameObject createQuickCashUpgradeItem(UpgradeItem item) {
		GameObject clone = createCashUpgradeItem (item);
		clone.name = "QuickUpgradeItem_" + item.id;
		return clone;
	}

	private GameObject createCashUpgradeItem(UpgradeItem item) {
		GameObject clone = instantiator.Instantiate(CashUpgradeItem);
		clone.transform.SetParent(UpgradeContainer.transform, false);
		CashUpgradeItemMgr mgr = clone.GetComponent<CashUpgradeItemMgr>();
		mgr.Init(item);
		return clone;
	}

    private IEnumerable<UpgradeItem> nextNotOwnedUpgradesList()
    {
        // Example: UpgradesShown is 3 and the first two upgrades are owned, so it takes 5, drops
        // the two owned ones and keeps upgrades 3 to 5.
        Dictionary<String, UpgradeItem> ownedIds = UpgradeItems.ToDictionary(i => i.id, i => i);
        return AllUpgrades
            .Take(UpgradesShown + ownedIds.Count)
            .Where(l => !ownedIds.ContainsKey(l.id))
            .Take(UpgradesShown);
    }

    private Dictionary<String, UpgradeItem> nextNotOwnedUpgrades()
    {
        return nextNotOwnedUpgradesList().ToDictionary(i => i.id, i => i);
    }

	private void InitializeQuickUpgrade() {
        UpgradeItems.ObserveCountChanged(true)
            .Subscribe(_ => {
            // Takes a snapshot so the search sees the collection as it was at this change.
            List<UpgradeItem> owned = UpgradeItems.ToList();
            UpgradeItem next = AllUpgrades.Find(level =>
                owned.Find(i =>
                    level.id == i.id
                ) == null
            );
            replaceQuickCashUpgradeItem(next);
        });
    }

	private void replaceQuickCashUpgradeItem(UpgradeItem next) {
		// With nothing left to buy, an empty object holds the slot's place, so later replacements
		// still have a parent and a position.
		GameObject newQuick = next != null ? createQuickCashUpgradeItem(next) : new GameObject();
		replace(QuickUpgradeItem, newQuick);
		QuickUpgradeItem = newQuick;
	}

	public static GameObject replace(GameObject toBeRemoved, GameObject toBeAdded) {
		// The new object takes the old one's parent and world position before the old one is
		// destroyed; toBeRemoved must not be null.
		toBeAdded.transform.SetParent(toBeRemoved.transform.parent, false);
		toBeAdded.transform.position = toBeRemoved.transform.position;
        toBeRemoved.DestroyAndNotify();
		return toBeAdded;
	}
}
