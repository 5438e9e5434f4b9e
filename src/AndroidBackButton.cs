/*
 * Sits on the HUD's back button: the device's back key presses the button while this component
 * is enabled (the gacha sequences disable it).
 */
using UnityEngine;
using UnityEngine.UI;

public class AndroidBackButton : MonoBehaviour {

    void Update() {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            GetComponent<Button>().onClick.Invoke();
        }
    }
}
