// Stand-in for TheNextFlow's MobileNativePopups (native alert dialog): the dialog is logged; nobody presses
// its button here, so the callback is never called.
using System;

namespace TheNextFlow.UnityPlugins
{
    public static class MobileNativePopups
    {
        public static void OpenAlertDialog(string title, string message, string accept, Action onAccept)
        {
            UnityEngine.Debug.Log("[MobileNativePopups] Alert \"" + title + "\": " + message + " [" + accept + "]");
        }
    }
}
