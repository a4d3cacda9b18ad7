/*
 * Talks to a web backend and to Facebook analytics. Requests are JSON bodies posted by
 * LambdaInvoke to a function name added to a base URL: UserTracking writes a tracking record
 * without keeping the reply, WaitGetVersion reads version data, and OnWaitCognitoSync forwards a
 * caller's payload and raises OnEventCognitoSync with the reply. Replies land in the shared
 * resultError and resultData fields, which GetJSONDataFromServer hands out once and clears. The
 * Log methods forward to Facebook app events and return early until the SDK is initialized.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using System.Text;
using Facebook.Unity;
using Facebook.MiniJSON;


public class JalsaVia : Singleton<JalsaVia>
{
    const string TAG = "JALSAVIA::";

    const string ApiInvokeURL = "https://api.puzzle-backend.example/puzzle/";

    /// <summary>
    /// Last body from a waited call; empty after a no-network call or after GetJSONDataFromServer
    /// reads it.
    /// </summary>
    string resultData;
    string resultError;
    /// <summary>
    /// False while WaitGetVersion runs and true once it ends, whether or not a reply came back.
    /// </summary>
    bool bGetVersionDone;

    #region event
    public event Action<string, string> OnEventCognitoSync;

    #endregion

    /// <summary>
    /// Sent with every GET and POST made through this class.
    /// </summary>
    private readonly Dictionary<string, string> baseHeaders = new Dictionary<string, string>() { { "Content-Type", "application/json" }, { "x-api-key", "YOUR_API_KEY" } };
    public bool IsGetVersionDone
    {
        get { return bGetVersionDone; }
        set { bGetVersionDone = value; }
    }

    /// <summary>
    /// With no network the coroutine ends at once and clears resultData, so callers read no answer.
    /// Only a call that waits for its result stores it.
    /// </summary>
    IEnumerator LambdaInvoke(string funcName, string payload, bool bWaitResult = true)
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            resultData = string.Empty;
            yield break;
        }
     
        // funcName becomes the last path segment, such as "dynamodb" or "cognito".
        string invokeURL = ApiInvokeURL + funcName;
        var www = POST(invokeURL, payload);
        yield return www;

        // The results are shared fields, so two waited calls at once overwrite each other; callers
        // read them right after they yield.
        if (bWaitResult)
        {
            resultError = www.error;
            resultData = www.text;
        }
        SelvezaLogger.Log(TAG + "LambdaInvoke result = " + www.text);
        www.Dispose();
    }

    /// <summary>
    /// Item carries user and device fields plus Data, itself a JSON string of the single pair
    /// jsonData: amount, so Data is serialized twice; jsonData "coins" with amount "10" gives the
    /// string {"coins":"10"}. The reply is not stored, so a pending waited result in resultData is
    /// left alone.
    /// </summary>
    public void UserTracking(string action, string jsonData, string amount = "")
    {
        Dictionary<string, object> json = new Dictionary<string, object>();

        json.Add("operation", "create");

        Dictionary<string, object> payload = new Dictionary<string, object>();
        payload.Add("TableName", "UserTracking");

        Dictionary<string, string> keyattribute = new Dictionary<string, string>();

        keyattribute.Add("IdentityId", CognitoManager.Instance.GetUserID());
        // UTC with milliseconds in ISO 8601 form; the invariant culture keeps the device locale
        // from changing digits or separators.
        keyattribute.Add("DateCreated", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", System.Globalization.CultureInfo.InvariantCulture));
        keyattribute.Add("Version", Application.version);
        keyattribute.Add("Platform", Application.platform.ToString());
        keyattribute.Add("IdentityPoolId", CognitoManager.IdentityPoolId);
        keyattribute.Add("Action", action);

        Dictionary<string, object> testData = new Dictionary<string, object>();

        testData.Add(jsonData, amount);

        keyattribute.Add("Data", Json.Serialize(testData));

        payload.Add("Item", keyattribute);


        json.Add("payload", payload);

        StartCoroutine(LambdaInvoke("dynamodb", Json.Serialize(json), false));
    }
    /// <summary>
    /// Callers yield on this or poll IsGetVersionDone, then take the reply with
    /// GetJSONDataFromServer. The key is the product name plus the running platform.
    /// </summary>
    public IEnumerator WaitGetVersion()
    {
        SelvezaLogger.LogWarning(TAG + "WaitVersion Start...");

        Dictionary<string, object> json = new Dictionary<string, object>();

        json.Add("operation", "read");

        Dictionary<string, object> payload = new Dictionary<string, object>();
        payload.Add("TableName", "VersionData");

        Dictionary<string, string> keyattribute = new Dictionary<string, string>();

        keyattribute.Add("Title", Application.productName);
        keyattribute.Add("Platform", Application.platform.ToString());

        payload.Add("Key", keyattribute);

        json.Add("payload", payload);

        bGetVersionDone = false;
        SelvezaLogger.Log(TAG + "request body = " + Json.Serialize(json));

        yield return StartCoroutine(LambdaInvoke("dynamodb", Json.Serialize(json), true));

        bGetVersionDone = true;
        SelvezaLogger.LogWarning(TAG + "WaitVersion End...");
    }

    public void WaitCognitoSync(string payload)
    {
        StartCoroutine(OnWaitCognitoSync(payload));
    }

    public IEnumerator OnWaitCognitoSync(string payload)
    {
        SelvezaLogger.Log("OnWaitCognitoSync >>> " + payload);
        yield return StartCoroutine(LambdaInvoke("cognito", payload, true));

        // Subscribers get (error, body); the body stays in resultData until GetJSONDataFromServer
        // takes it.
        if (OnEventCognitoSync != null)
            OnEventCognitoSync(resultError, resultData);
    }

    /// <summary>
    /// Read-once: a second call with no new reply in between returns empty.
    /// </summary>
    public string GetJSONDataFromServer()
    {
        string result = resultData;
        resultData = string.Empty;

        return result;
    }

    public WWW GET(string url)
    {
        WWW www = new WWW(url, null, baseHeaders);
        return www;
    }

    /// <summary>
    /// A body makes WWW send a POST; the request is already running, and the caller must yield on
    /// it and dispose it.
    /// </summary>
    public WWW POST(string url, string post)
    {
        byte[] postBytes = Encoding.UTF8.GetBytes(post);
        WWW www = new WWW(url, postBytes, baseHeaders);
        return www;
    }

    public void LogScreen(string title)
    {
        if (!FB.IsInitialized)
            return;

        FB.LogAppEvent("scene_" + title);
    }

    /// <summary>
    /// eventCategory is the event name; eventLabel and value become parameters only when non-null.
    /// </summary>
    public void LogEvent(string eventCategory, string eventAction, string eventLabel = null, object value = null)
    {
        if (!FB.IsInitialized)
            return;
        
        Dictionary<string, object> parameters = new Dictionary<string, object>()
        {
            {  "version", Application.version},
            { "eventAction", eventAction},
        };

        if (eventLabel != null)
        {
            parameters["eventLabel"] = eventLabel;
        }
        
        if (value != null)
        {
            parameters["value"] = value;
        }
        
        FB.LogAppEvent(eventCategory, null, parameters);
    }

    public void LogTransaction(string transID, string affiliation, double revenue, double tax, double shipping)
    {
        if (!FB.IsInitialized)
            return;

        Dictionary<string, object> purchaseItems = new Dictionary<string, object>()
        {
            {  "version", Application.version},
            { "transID", transID},
            { "affiliation", affiliation},
        };

        // Revenue is narrowed to float and logged in USD, with version, transID and affiliation as
        // parameters.
        FB.LogPurchase((float)revenue, "USD", purchaseItems);
    }
}
