/*
 * Opens one of two Facebook pages through public methods, trying the app link first and then the
 * web address when little level time has passed.
 */
using UnityEngine;

public class OpenFacebook : MonoBehaviour
{
    public void CallSelnevan()
    {
        OpenSelnevan();
    }

    public void CallFarmAway()
    {
        OpenFarmAway();
    }

    private void OpenSelnevan()
    {
        var startTime = Time.timeSinceLevelLoad;
        Application.OpenURL("fb://profile/STUDIO_PAGE_ID");
        // The web page also opens if at most one second of level time passed during the app-link
        // call.
        if (Time.timeSinceLevelLoad - startTime <= 1)
        {
            Application.OpenURL("https://www.facebook.com/examplestudiogames");
        }
    }

    private void OpenFarmAway()
    {
        var startTime = Time.timeSinceLevelLoad;
        Application.OpenURL("fb://profile/GAME_PAGE_ID");
        // Uses the same one-second rule as the other page.
        if (Time.timeSinceLevelLoad - startTime <= 1)
        {
            Application.OpenURL("https://www.facebook.com/farmawaygame");
        }
    }
}
