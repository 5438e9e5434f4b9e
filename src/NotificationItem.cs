/*
 * Shows a notification: it sets the text, then plays the clip passed in, or else Clips if it is
 * assigned, or else Clip.
 */
using UnityEngine;
using UnityEngine.UI;

public class NotificationItem : MonoBehaviour
{
    public Text NotificationText;
    public DynamicClip Clip;
    public RandomClip Clips;

    public void SetupNotification(string st, Playable clip=null)
    {
        NotificationText.text = st;
        Playable p = clip != null ? clip : (Clips != null ? (Playable) Clips : Clip);
        p.Play();
    }
}
