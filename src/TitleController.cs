/*
 * Drives the title screen: it shows the app version, plays title audio, logs the screen, then runs
 * a startup coroutine that covers the screen with the loading panel while it sets the login
 * buttons and compares the server's minimum version with the local one. The play button loads
 * stage select, first going through a Facebook login when the Cognito manager asks for one.
 * Facebook login and logout both update Cognito and refresh the buttons. The loading panel is
 * shared state, shown before each slow step and hidden when it ends or fails.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Facebook.Unity;
using UnityEngine.UI;
using Facebook.MiniJSON;

public class TitleController : MonoBehaviour
{
    [Header("Title Window")]
    public GameObject objWindowExit;
    public GameObject objPlayBnt;
    public GameObject bntLogout;
    public GameObject bntGuest;

    [Header("LoadingPanel")]
    public GameObject objWindowLoading;

    [Header("LoginFail")]
    public GameObject objWindowFacebookFail;
    public GameObject objWindowNetworkFail;
    public GameObject objWindowSupport;
    public GameObject objWindowUpdate;
    
    public GameObject objPlusJewelsFB;

    public Animator[] objTitleObjects;
    public Text txtVersion;
    
    private void Start()
    {
        txtVersion.text = Application.version;

        Singleton<SoundEffect>.Instance.PlaySoundRandom(SoundEffect.Title);

        StartCoroutine(StartInit());
        Singleton<JalsaVia>.Instance.LogScreen("title");
    }

    #region  StartInit
    private IEnumerator StartInit()
    {
        // The panel is hidden after the version check even when the update window was opened.
        SetLoadingScreen(true);
        SetInitButton();
        yield return StartCoroutine(OnVersionCheck());
        SetLoadingScreen(false);
    }

    private IEnumerator OnVersionCheck()
    {
        // Once the version has been fetched, a later visit to the title skips the check.
        if (Singleton<JalsaVia>.Instance.IsGetVersionDone)
            yield break;

        yield return StartCoroutine(Singleton<JalsaVia>.Instance.WaitGetVersion());
        string response = Singleton<JalsaVia>.Instance.GetJSONDataFromServer();

        // An empty server reply skips the check, so the title stays playable.
        if (string.IsNullOrEmpty(response))
            yield break;
        

        IDictionary result = Json.Deserialize(response) as IDictionary;

        if (result != null && result.Contains("Item"))
        {
            IDictionary item = result["Item"] as IDictionary;

            if (item.Contains("Version"))
            {
                try
                {
                    string[] strlimit = ((string)item["Version"]).Split('.');
                    string[] strlocal = Application.version.Split('.');
                    // Versions are compared by their first differing part, so "1.2.10" is below
                    // "1.3.0"; a missing part counts as 0. A part with anything besides digits
                    // throws FormatException, which is logged below, and the title stays usable.
                    int limitV = 0, currentV = 0;
                    for (int i = 0; i < System.Math.Max(strlimit.Length, strlocal.Length); i++)
                    {
                        int limitPart = i < strlimit.Length ? int.Parse(strlimit[i]) : 0;
                        int localPart = i < strlocal.Length ? int.Parse(strlocal[i]) : 0;
                        // Example: limit "2.0" against local "1.9.5" sets 2 and 1 at i=0; the
                        // values then differ and stay, so 1 < 2 opens the update window.
                        if (limitV == currentV)
                        {
                            limitV = limitPart;
                            currentV = localPart;
                        }
                    }

                    // Only a strictly lower local version blocks play; equal or newer falls
                    // through.
                    if (currentV < limitV)
                    {
                        WindowManager.Instance.OpenWindow(objWindowUpdate);
                        yield break;
                    }
                }
                catch (System.FormatException)
                {
                    SelvezaLogger.LogError("limit Version Check Error");
                }
            }
        }
    }


    private void SetInitButton()
    {
        SelvezaLogger.Log("SetInitButton::FB.IsLoggedIn = " + FB.IsLoggedIn);

        // Guest and logout buttons are exclusive, chosen by the current Facebook session.
        bntGuest.SetActive(!FB.IsLoggedIn);
        bntLogout.SetActive(FB.IsLoggedIn);

        // The jewel bonus badge stays visible until the facebook_login achievement has any grade
        // unlocked.
        bool isUnlock = (Singleton<AchievementsManager>.Instance.GetAchievementKeeper(AchievementType.facebook_login).unlockGrade > 0) ? true : false;
        objPlusJewelsFB.SetActive(!isUnlock);
    }
    #endregion

    private void Update()
    {
        // Escape or E only opens the exit window; quitting happens in GameExit.
        if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.E))
        {
            WindowManager.Instance.OpenWindow(objWindowExit);
        }
    }

    #region  Application Exit
    public void GameExit()
    {
        Application.Quit();
    }
    #endregion

    #region LoadingGame

    public void StartStageSelect()
    {
        SelvezaLogger.Log("StartStageSelect::FB.IsLoggedIn = " + FB.IsLoggedIn);

        // Three routes: an active Facebook session loads at once, a Cognito-linked Facebook
        // account without a session logs in again and loads from the callback, and anything else
        // plays as guest.
        if (FB.IsLoggedIn)
        {
            LoadingGameAsync();
        }
        else if (Singleton<CognitoManager>.Instance.IsFBLogin())
        {
            FB.LogInWithReadPermissions(new List<string>() { "public_profile", "email", "user_friends" }, OnFaceBookLogin);
        }
        else
        {
            LoadingGameAsync();
        }
    }

    private void LoadingGameAsync()
    {
        StartCoroutine(OnLoadingGameAsync());
    }

    private void SetLoadingScreen(bool disbale)
    {
        // A missing panel reference is tolerated, so loading-screen calls never throw here.
        if (objWindowLoading)
        {
            objWindowLoading.SetActive(disbale);
        }
    }

    IEnumerator OnLoadingGameAsync()
    {
        // The flag is set before the sync starts and before the scene load begins.
        Singleton<CognitoManager>.Instance.IsTitleToSelect = true;
        Singleton<CognitoManager>.Instance.StartSynctoCognito();

        LoadingScreenManager.LoadScene(LoadingScreenManager.SceneStageSelect);

        yield break;
    }

    #endregion

    #region  Login & Logout
    public void FBLogin()
    {
        // The panel is left up on success, since the callback moves on to loading the scene.
        SetLoadingScreen(true);
        FB.LogInWithReadPermissions(new List<string>() { "public_profile", "email", "user_friends" }, OnFaceBookLogin);
    }

    private void OnFaceBookLogin(IResult result)
    {
        // Cancel and error are judged only by the SDK's login state, not by the result object.
        if (!FB.IsLoggedIn)
        {
            SetLoadingScreen(false);
            WindowManager.Instance.OpenWindow(objWindowFacebookFail);
        }
        else
        {
            SetInitButton();
            Singleton<CognitoManager>.Instance.FacebookLoginToCognito();
            LoadingGameAsync();
        }
    }

    /// <summary>
    /// Logout FaceBook Button Click
    /// </summary>
    public void FaceBookLogout()
    {
        StartCoroutine(OnFBLogout());
    }

    private IEnumerator OnFBLogout()
    {
        SetLoadingScreen(true);
        FB.LogOut();

        // Polls once per frame until the SDK clears the session, so Cognito is told only after
        // logout completes.
        while (FB.IsLoggedIn)
            yield return null;

        Singleton<JalsaVia>.Instance.UserTracking("facebook", "logout", string.Empty);
        Singleton<CognitoManager>.Instance.FacebookLogoutToCognito();

        SetLoadingScreen(false);   
        // Refreshing the buttons brings the guest button back.
        SetInitButton();
    }
    #endregion
}
