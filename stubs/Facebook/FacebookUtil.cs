// Stand-in for the FacebookUtil helper that came with the Facebook SDK's samples: builds picture queries and
// reads the Graph answers (profile, friends, picture URL) with MiniJSON.
using System.Collections.Generic;
using Facebook.MiniJSON;

public static class FacebookUtil
{
    public static string GetPictureURL(string facebookID, int width, int height)
    {
        return "/" + facebookID + "/picture?width=" + width + "&height=" + height + "&redirect=false";
    }

    public static Dictionary<string, string> DeserializeJSONProfile(string response)
    {
        var answer = Json.Deserialize(response) as Dictionary<string, object>;
        var profile = new Dictionary<string, string>();
        object name;
        if (answer != null && answer.TryGetValue("first_name", out name)) profile["first_name"] = (string)name;
        return profile;
    }

    public static List<object> DeserializeJSONFriends(string response)
    {
        var answer = Json.Deserialize(response) as Dictionary<string, object>;
        object friends;
        if (answer != null && answer.TryGetValue("friends", out friends))
            return (List<object>)((Dictionary<string, object>)friends)["data"];
        return new List<object>();
    }

    public static string DeserializePictureURLString(string response)
    {
        var answer = Json.Deserialize(response) as Dictionary<string, object>;
        object url;
        return answer != null && ((Dictionary<string, object>)answer["data"]).TryGetValue("url", out url) ? (string)url : null;
    }
}
