/*
 * Same as NotificationItem: it sets the text and plays the clip passed in, otherwise Clips,
 * otherwise Clip.
 */
using UnityEngine;
using UnityEngine.UI;

public class NotificationItemShoebox : MonoBehaviour
{
    public Text NotificationText;
    public DynamicClip Clip;
    public RandomClip Clips;

    public void SetupNotificationShoebox(string st, Playable clip=null)
    {
        NotificationText.text = st;
        Playable p = clip != null ? clip : (Clips != null ? (Playable) Clips : Clip);
        p.Play();
    }
}
