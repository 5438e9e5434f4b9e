// Stand-in for the Facebook Unity SDK's result types (Facebook.Unity: IResult and the per-call result
// interfaces, the callback delegates, HttpMethod, ShareDialogMode, AccessToken).
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    /// <summary>
    /// Only GET exists here, while the SDK's HttpMethod also has POST and DELETE.
    /// </summary>
    public enum HttpMethod { GET }
    public enum ShareDialogMode { NATIVE }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult { }
    public interface IGraphResult : IResult { }
    public interface IAppRequestResult : IResult { }
    public interface IAppInviteResult : IResult { }
    public interface IShareResult : IResult { }

    internal sealed class StandInResult : ILoginResult, IGraphResult, IAppRequestResult, IAppInviteResult, IShareResult
    {
        public string Error { get; private set; }
        public IDictionary<string, object> ResultDictionary { get; private set; }
        public string RawResult { get; private set; }
        public bool Cancelled { get; private set; }

        public static StandInResult Ok(Dictionary<string, object> answer)
        {
            return new StandInResult { ResultDictionary = answer, RawResult = System.Text.Json.JsonSerializer.Serialize(answer) };
        }

        public static StandInResult Cancel()
        {
            return new StandInResult { Cancelled = true, ResultDictionary = new Dictionary<string, object> { { "cancelled", true } }, RawResult = "{\"cancelled\":true}" };
        }

        public static StandInResult Fail(string error)
        {
            return new StandInResult { Error = error, ResultDictionary = new Dictionary<string, object>(), RawResult = "" };
        }
    }

    /// <summary>
    /// Only the user id is carried here, while the SDK's AccessToken also holds the token string,
    /// its expiry and its permissions.
    /// </summary>
    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string UserId { get; internal set; }
    }
}
