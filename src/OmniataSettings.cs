// The Omniata account the game reports to and fetches its config channel from.
[System.Serializable]
public class OmniataSettings {
    public string Org;
    public string ApiKeyAndroidDev;
    public string ApiKeyAndroidLive;
}
