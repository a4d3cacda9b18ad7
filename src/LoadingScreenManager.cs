/*
 * Shows a loading scene between two scenes. The static LoadScene records the target index and
 * opens the loading scene, whose Start reads that index and runs LoadAsync. LoadAsync shows a
 * random tip and a looping hand animation, fades the overlay and keeps the screen up for a minimum
 * time. When heading to stage select it also waits for cloud sync, then loads the target
 * asynchronously. In Single mode activation is held back until the fade-out has run, and in
 * Additive mode the loading scene is unloaded instead.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class LoadingScreenManager : MonoBehaviour {

    public GameObject[] objTips;
    public GameObject objShowObjs;
    public GameObject objHand;
    
    int tipIndex;

    [Header("Loading Visuals")]
    public Image fadeOverlay;

    [Header("Timing Settings")]
    public float waitOnLoadEnd;
    public float fadeDuration;

    [Header("Loading Settings")]
    public LoadSceneMode loadSceneMode = LoadSceneMode.Single;
    public ThreadPriority loadThreadPriority;

    [Header("Other")]
    private AsyncOperation operation;
    private Scene currentScene;

    #region Static Method
    public static int SceneGameLoader = 0;
    public static int SceneTitle = 1;
    public static int SceneStageSelect = 2;
    public static int SceneGame = 3;

    /// <summary>
    /// Build index of the loading scene itself, which LoadScene opens before the target.
    /// </summary>
    private static int loadingSceneIndex = 4;

    /// <summary>
    /// -1 means there is no pending target, and Start then returns without doing anything.
    /// </summary>
    public static int sceneToLoad = -1;

    public static void LoadScene(int levelNum)
    {
        Singleton<TimeManager>.Instance.OnTimerCallBack = null;
        Application.backgroundLoadingPriority = ThreadPriority.High;
        sceneToLoad = levelNum;

        SceneManager.LoadScene(loadingSceneIndex);
    }
    #endregion

    void Start()
    {
        if ( sceneToLoad < 0 )
        {
            return;
        }
        fadeOverlay.gameObject.SetActive(true);

        // The int overload of Random.Range excludes its maximum, so any index from 0 to Length-1
        // can be picked.
        tipIndex = Random.Range(0, objTips.Length);
        for (int i = 0; i < objTips.Length; i++)
        {
            objTips[i].SetActive(false);
        }

        objShowObjs.SetActive(false);

        currentScene = SceneManager.GetActiveScene();

        StartCoroutine(LoadAsync(sceneToLoad));
    }

    IEnumerator LoadAsync(int levelNum)
    {
        float preTime = Time.realtimeSinceStartup;

        ShowLoadingVisuals();

        yield return null;

        FadeIn();

        // Stage select is loaded only after CognitoManager reports its sync done, however long
        // that takes.
        if (levelNum == SceneStageSelect)
        {
            while (Singleton<CognitoManager>.Instance.IsSyncDone == false)
            {
                yield return null;
            }
        }

        // Keeps the loading screen up for at least waitOnLoadEnd seconds of real time. With
        // waitOnLoadEnd 2 and 0.5 s already spent, it waits another 1.5 s, and if more time has
        // passed there is no wait.
        float gapTime = Time.realtimeSinceStartup - preTime;
        if (waitOnLoadEnd > gapTime)
        {
            yield return new WaitForSeconds(waitOnLoadEnd - gapTime);
        }

        StartOperation(levelNum);

        while(!DoneLoading())
        {
            yield return null;
        }

        ShowCompletionVisuals();
        FadeOut();

        yield return new WaitForSeconds(fadeDuration);

        // In Additive mode the target is already active once isDone, so only the scene captured in
        // Start is removed.
        if (loadSceneMode == LoadSceneMode.Additive)
        {
            SceneManager.UnloadScene(currentScene.name);
        }
        else
        {
            operation.allowSceneActivation = true;
        }
    }

    void StartOperation(int levelNum)
    {
        Application.backgroundLoadingPriority = loadThreadPriority;

        operation = SceneManager.LoadSceneAsync(levelNum, loadSceneMode);
        if (loadSceneMode == LoadSceneMode.Single)
        {
            // With activation disabled, Unity holds the load at progress 0.9, which is why
            // DoneLoading checks that threshold instead of isDone for Single mode.
            operation.allowSceneActivation = false;
        }
    }

    bool DoneLoading()
    {
        return (loadSceneMode == LoadSceneMode.Additive && operation.isDone)
            || (loadSceneMode == LoadSceneMode.Single && operation.progress >= 0.9f);
    }

    void FadeIn()
    {
        // The third argument true makes the fade ignore Time.timeScale.
        fadeOverlay.CrossFadeAlpha(1, fadeDuration, true);
    }

    void FadeOut()
    {
        fadeOverlay.CrossFadeAlpha(0, fadeDuration, true);
    }

    void ShowLoadingVisuals()
    {
        objTips[tipIndex].SetActive(true);
        objShowObjs.SetActive(true);

        List<Vector3> path = new List<Vector3>();
        // This single waypoint lies 90 units to the right of the hand's start. With a linear path
        // and endless loops (-1), the hand slides right over one second and restarts from its
        // origin.
        path.Add(new Vector3(objHand.transform.localPosition.x + 90
            , objHand.transform.localPosition.y, 0));

        objHand.transform.DOLocalPath(path.ToArray(), 1, PathType.Linear, PathMode.Full3D)
            .SetEase(Ease.OutQuad)
            .SetLoops(-1);
    }

    void ShowCompletionVisuals()
    {
        objTips[tipIndex].SetActive(false);
        objShowObjs.SetActive(false);
        objHand.SetActive(false);
    }

}
