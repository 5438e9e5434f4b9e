// Stand-in for the device-id plugins (AttributionID: Google advertising id; AndroidDeviceID: Android id):
// there is no such id here; each call is logged and answers null (the game then writes "not found").
public static class AttributionID
{
    public static string GetAdId()
    {
        UnityEngine.Debug.Log("[AttributionID] GetAdId: no advertising id");
        return null;
    }
}

public static class AndroidDeviceID
{
    public static string GetID()
    {
        UnityEngine.Debug.Log("[AndroidDeviceID] GetID: no device id");
        return null;
    }
}
