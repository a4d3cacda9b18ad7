// Stand-in for the Facebook SDK's callback types (Facebook.Unity): delegates, result interfaces, AccessToken, HttpMethod, TryGetValue.
using System.Collections.Generic;
using Facebook.MiniJSON;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    /// <summary>
    /// This stub has only GET, whereas the SDK's HttpMethod also has POST and DELETE.
    /// </summary>
    public enum HttpMethod { GET }

    public interface IResult
    {
        /// <summary>Null on success.</summary>
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult { }
    public interface IGraphResult : IResult { }
    public interface IAppRequestResult : IResult { }
    public interface IShareResult : IResult { }
    public interface IAppInviteResult : IResult { }

    internal class Result : ILoginResult, IGraphResult, IAppRequestResult, IShareResult, IAppInviteResult
    {
        public string Error { get; private set; }
        public IDictionary<string, object> ResultDictionary { get; private set; }

        internal static Result Ok(IDictionary<string, object> dict) { return new Result { ResultDictionary = dict }; }

        internal static Result Fail(string error) { return new Result { Error = error }; }

        // The result as JSON text (the SDK's raw result).
        public override string ToString() { return Json.Serialize(ResultDictionary); }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string TokenString { get; private set; }
        public string UserId { get; private set; }

        internal AccessToken(string tokenString, string userId) { TokenString = tokenString; UserId = userId; }
    }

    public static class Utilities
    {
        /// <summary>True when the key is there and its value is a T.</summary>
        public static bool TryGetValue<T>(this IDictionary<string, object> dictionary, string key, out T value)
        {
            object o;
            if (dictionary.TryGetValue(key, out o) && o is T)
            {
                value = (T)o;
                return true;
            }
            value = default(T);
            return false;
        }
    }
}
