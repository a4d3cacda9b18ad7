using System.Collections;
using System.Collections.Generic;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameLoader : MonoBehaviour {

    /// <summary>
    /// These strings are stored keys. Renaming them loses the values already saved on devices.
    /// </summary>
    readonly string keyGameCetnerProcess = "GameCetnerProcess";
    readonly string keyGameCetnerLogined = "GameCetnerLogined";

    bool isFBLoginProcDone = false;
    bool isFBInitDone = false;

    void Awake()
    {
        InitFB();
        // Unity stops updating while the app is out of focus.
        Application.runInBackground = false;
    }

    void Start()
    {
        int targetScreenSToFPS = 60;
        Application.targetFrameRate = targetScreenSToFPS;

        StartCoroutine(StartLoad());
    }

    IEnumerator StartLoad()
    {
        InitGameCenter();

        // isFBInitDone ends the wait even when Init failed. Without it a failed Init would leave
        // this loop waiting forever.
        while (!FB.IsInitialized && !isFBInitDone)
        {
            yield return null;
        }

        // Cognito must be initialized before IsFBLogin is queried.
        Singleton<CognitoManager>.Instance.Init();
        // 페이스북이 이미 로그인 되어있으면 바로 로그인됨. IsLoggedIn = true
        // 페스북 로그인되어 있지 않는 상태에서는 cognito로 사용자 Id를 불러 온다.
        isFBLoginProcDone = false;
        // Logs in only when the SDK has no session but Cognito records a Facebook login. Otherwise
        // startup goes straight on.
        if (!FB.IsLoggedIn && Singleton<CognitoManager>.Instance.IsFBLogin())
        {
            FB.LogInWithReadPermissions(
                new List<string>() { "public_profile", "email", "user_friends" },
                this.OnFaceBookLogin);
            
            // OnFaceBookLogin sets the flag for every result, including cancel and error, so this
            // loop always ends once the SDK answers.
            while (!isFBLoginProcDone)
            {
                yield return null;
            }
        }

        // Runs after any Facebook login attempt, so FacebookLoginToCognito sees the final login
        // state.
        Singleton<RiverPurchaseManager>.Instance.Initialize();
        Singleton<TimeManager>.Instance.Init();
        Singleton<CognitoManager>.Instance.FacebookLoginToCognito();

        Singleton<SimpleNotification>.Instance.Init();
        SceneManager.LoadScene(LoadingScreenManager.SceneTitle);
    }

    private void OnFaceBookLogin(IResult result)
    {
        isFBLoginProcDone = true;
    }

    private void InitFB()
    {
        if (FB.IsInitialized)
        {
            FB.ActivateApp();
        }
        else
        {
            //  Initialize the Facebook SDK
            FB.Init(InitCallback, OnHideUnity);
        }
    }

    //This is called when the FB.Init has completed either successfully or 
    //unsuccessfully. If initialization was successful we activate the app. If it was 
    //unsuccessful we simply write a log statement to the console.
    private void InitCallback()
    {
        isFBInitDone = true;
        if (FB.IsInitialized)
        {
            FB.ActivateApp();
        }
        else
        {
            SelvezaLogger.Log("Failed to Initialize the Facebook SDK");
        }
    }

    //Called when FB Unity SDK has determined if the Unity game is shown in focus or if it's under another window.
    //
    //isGameShown
    //A bool which is set to true when game is shown to the users.
    //Set to false if game is either closed or in the background.

    //When game is paused (isGameShown is false -or- pause is true), set the Time.timeScale to 0 so the game engine doesn't execute the frame update.
    private void OnHideUnity(bool isGameShown)
    {
        SelvezaLogger.Log("OnHideUnity");
        if (!isGameShown)
        {
            //Pause the game - we will need to hide
            Time.timeScale = 0;
        }
        else
        {
            //Resume the game - we're getting focus again
            Time.timeScale = 1;
        }
    }

    void InitGameCenter()
    {
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration
            .Builder()
            .Build();

        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.Activate();

        // Once a login succeeded, later launches authenticate silently and ignore the result.
        if (IsAutoGameCenterLogin())
        {
            // authenticate user: if connect fail, maintaining connect try.
            Social.localUser.Authenticate((bool success) => {
            });
        }
        else
        {
            // The first unsuccessful attempt is tried only once. It records that the attempt
            // happened and whether it succeeded. After a failure, no automatic authentication runs
            // at startup.
            if (!IsGameCenterLoginProcess())
            {
                // authenticate user: if connect fail, user decide next connect configuration.
                Social.localUser.Authenticate((bool success) => {
                    SetGameCenterLoginProcess(true);
                    SetAutoGameCenterLogin(success);
                });
            }
        }
    }

    bool IsGameCenterLoginProcess()
    {
        return CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetBool(keyGameCetnerProcess, false);
    }

    void SetGameCenterLoginProcess(bool value)
    {
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetBool(keyGameCetnerProcess, value);
    }

    bool IsAutoGameCenterLogin()
    {
        return CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetBool(keyGameCetnerLogined, false);
    }

    void SetAutoGameCenterLogin(bool value)
    {
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetBool(keyGameCetnerLogined, value);
    }
}
