/*
 * Hides every listed tab, then shows the given one, even if unlisted.
 */
using UnityEngine;

public class TabSwitcher : MonoBehaviour
{
  public GameObject[] Tabs;

  public void ActivateTab(GameObject tab)
  {
    foreach(GameObject obj in Tabs)
    {
      obj.SetActive(false);
    }

    tab.SetActive(true);
  }
}
