using UnityEngine;

// A sound clip with the name the game asks for it by; set in the Inspector.
[System.Serializable]
public class NamedClip {
    public string name;
    public AudioClip clip;
}
