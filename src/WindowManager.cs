/*
 * Keeps a stack of window GameObjects in which only the top one is active. Opening hides the
 * current top and pushes the new window; closing pops it and, once its close finishes, reactivates
 * the window beneath. Windows with an Animator child are driven through an is_open bool, and
 * coroutines fire the end callbacks after fixed delays, checking stack membership so a window
 * reopened or closed meanwhile is skipped. A single shared background is shown on open and hidden
 * on close, and the first WindowManager to wake becomes the static Instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
public interface IWindowManager
{
    /// <summary>
    /// Each call replaces every listener on the four events, and any argument left null clears that
    /// event.
    /// </summary>
    void SetWindowCallBack(Action<GameObject, object> onOpenStartCallback = null, Action<GameObject, object> onOpeneEndCallback = null, Action<GameObject, object> onCloseStartCallback = null, Action<GameObject, object> onCloseEndCallback = null);

    /// <summary> Open window. </summary>
    void OpenWindow(GameObject window);

    /// <summary> Close current open window. </summary>
    void CloseWindow();

    /// <summary> Close specified window. </summary>
    bool CloseWindow(GameObject windowId, object args);

    /// <summary> Close Window with data. </summary>
    bool CloseWindow(object args);

    /// <summary>
    /// Opens window and passes data to the open callbacks.
    /// </summary>
    void OpenWindow(GameObject windowobj, object args = null, bool bBG = true);
}

public class WindowManager : MonoBehaviour, IWindowManager
{
    #region Variable
    /// <summary>
    /// Set only by the first instance to wake and cleared only when that same instance is
    /// destroyed; later instances just log a warning.
    /// </summary>
    public static WindowManager Instance { get; private set; }

    /// <summary> Windows stack. </summary>
    private Stack<GameObject> windows = new Stack<GameObject>();



    /// <summary>
    /// One backdrop serves every window, so closing any window hides it even while others stay
    /// stacked, until DoOpenWindowInStack shows it again.
    /// </summary>
    public GameObject bBackGround;
    /// <summary>
    /// Animator bool parameter set true on open and false on close.
    /// </summary>
    readonly string is_open = "is_open";

    public event Action<GameObject, object> WindowOpenStart;
    public event Action<GameObject, object> WindowOpenEnd;
    public event Action<GameObject, object> WindowCloseStart;
    public event Action<GameObject, object> WindowCloseEnd;

    /// <summary>
    /// Seconds to wait after an animated close before the close-end callback, deactivation and
    /// reshowing the window below.
    /// </summary>
    float Time_Close = 0.35f;
    /// <summary>
    /// Seconds to wait after an animated open before the open-end callback.
    /// </summary>
    float Time_Open = 0.6f;

    #endregion


    #region Private Method
    /// <summary>
    /// Do open window.
    /// </summary>
    void DoOpenWindow(GameObject window, object args = null, bool bBG = true)
    {
        // Pause previous window.
        var amount = windows.Count;
        // Hiding the current top here is undone by DoOpenWindowInStack when the new window is
        // closed.
        if (amount != 0)
        {
            windows.Peek().SetActive(false);
        }
        // Open and push new window.
        windows.Push(window);
        window.SetActive(true);
        // With bBG false the background is left as it is, so an already visible one stays shown.
        if (bBackGround && bBG)
        {
            bBackGround.SetActive(true);
        }

        OnWindowOpened(window, args);
    }

    /// <summary>
    /// Runs after the top window is popped and hidden; it shows the new top and also the
    /// background, whatever bBG that window was first opened with.
    /// </summary>
    void DoOpenWindowInStack()
    {
        if (windows.Count > 0)
        {
            var lastOpenWindow = windows.Peek();
            // Unity's bool check also skips a stacked window that has been destroyed, in which
            // case nothing is reactivated.
            if (lastOpenWindow)
            {
                lastOpenWindow.SetActive(true);
                if (bBackGround)
                {
                    bBackGround.SetActive(true);
                }
            }
        }
    }

    public GameObject GetOpenWindow()
    {
        if (windows.Count > 0)
        {
            return windows.Peek();
        }

        return null;
    }
    #endregion

    #region Event

    #region CallBack
    protected void Awake()
    {
        if (Instance == null)
        {
            // Remember this script.
            Instance = this;
        }
        else
        {
            SelvezaLogger.LogWarning("Multiple window manager found, please use only one.", this);
        }
    }
    protected void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
    #endregion


    /// <summary>
    /// The window has already been popped when this runs. Without an Animator it hides at once, the
    /// window below reappears, and WindowCloseEnd never fires.
    /// </summary>
    void OnWindowClosed(GameObject window, object args = null)
    {
        SelvezaLogger.LogWarning("WindowCloseStart Start.. " + window.name);
        if (WindowCloseStart != null)
        {
            WindowCloseStart(window, args);
        }

        if (bBackGround && bBackGround.activeInHierarchy)
        {
            bBackGround.SetActive(false);
        }

        // Also finds an Animator on the window object itself, not only on its children.
        Animator animator = window.GetComponentInChildren<Animator>();

        if (animator != null)
        {
            animator.SetBool(is_open, false);
            StartCoroutine(OnEventWindowClosed(animator, window, args));
        }
        else
        {
            window.SetActive(false);
            DoOpenWindowInStack();
        }
    }


    IEnumerator OnEventWindowClosed(Animator animator, GameObject window, object args = null)
    {
        yield return new WaitForSeconds(Time_Close);
        // A window opened again during the wait stays open.
        if (windows.Contains(window))
            yield break;
        SelvezaLogger.LogWarning("OnEventWindowClosed End.." + window.name);
        if (WindowCloseEnd != null)
        {
            WindowCloseEnd(window, args);
        }

        window.SetActive(false);
        // Shows whatever is now on top, which may be a window opened during the delay.
        DoOpenWindowInStack();
    }

    void OnWindowOpened(GameObject window, object args = null)
    {
        SelvezaLogger.LogWarning("OnWindowOpened Start.." + window.name);
        if (WindowOpenStart != null)
        {
            WindowOpenStart(window, args);
        }

        Animator animator = window.GetComponentInChildren<Animator>();
        // A window with no Animator gets WindowOpenStart but never WindowOpenEnd.
        if (animator != null)
        {
            animator.SetBool(is_open, true);
            StartCoroutine(OnEventWindowOpened(animator, window, args));
        }
    }

    IEnumerator OnEventWindowOpened(Animator animator, GameObject window, object args = null)
    {
        yield return new WaitForSeconds(Time_Open);
        // A window closed during the wait gets no open-end callback.
        if (!windows.Contains(window))
            yield break;
        SelvezaLogger.LogWarning("OnWindowOpened End.." + window.name);
        if (WindowOpenEnd != null)
        {
            WindowOpenEnd(window, args);
        }
    }
    #endregion

    #region public Method

    public void CloseWindow()
    {
        CloseWindow(null);
    }

    /// <summary>
    /// Closes the specified window if it is the current open window.
    /// Passes arguments to the close callbacks.
    /// </summary>
    public bool CloseWindow(GameObject windowId, object args)
    {
        // Only the top window can be closed by id; a window lower in the stack returns false
        // without a warning.
        GameObject param = GetOpenWindow();
        if (param == null)
        {
            SelvezaLogger.LogWarning("Can't close window with id '" + windowId + "', not found in open windows.", this);
            return false;
        }

        if (param.Equals(windowId))
        {
            return CloseWindow(args);
        }

        return false;
    }

    /// <summary>
    /// Closes current open window.
    /// Passes arguments to the close callbacks.
    /// </summary>
    public bool CloseWindow(object args)
    {
        // Closing with an empty stack is a no-op that returns false.
        if (windows.Count == 0)
        {
            return false;
        }

        // Get current open window.
        GameObject window = windows.Pop();

        SelvezaLogger.Log("Closed window '" + window + "' with id '" + window.name + "'.");

        // Do callback.
        OnWindowClosed(window, args);

        return true;
    }

    /// <summary>
    /// After the delay this closes whatever is on top at that moment, which may not be the window
    /// that was on top when it was called.
    /// </summary>
    public void CloseWindowTimer(float time = 0, object args = null)
    {
        StartCoroutine(OnCloseWindowTimer(time, args));
    }
    IEnumerator OnCloseWindowTimer(float time, object args = null)
    {
        yield return new WaitForSeconds(time);
        CloseWindow(args);
    }

    public void SetWindowCallBack(Action<GameObject, object> onOpenStartCallback = null, Action<GameObject, object> onOpeneEndCallback = null, Action<GameObject, object> onCloseStartCallback = null, Action<GameObject, object> onCloseEndCallback = null)
    {
        WindowOpenStart = onOpenStartCallback;
        WindowOpenEnd = onOpeneEndCallback;
        WindowCloseStart = onCloseStartCallback;
        WindowCloseEnd = onCloseEndCallback;
    }

    /// <summary>
    /// Opens window.
    /// </summary>
    public void OpenWindow(GameObject windowobj)
    {
        // bBG takes its default of true, so the background is shown.
        OpenWindow(windowobj, null);
    }

    /// <summary>
    /// Opens window and passes data to the open callbacks.
    /// </summary>
    public void OpenWindow(GameObject windowobj, object args, bool bBG = true)
    {
        GameObject Param = GetOpenWindow();
        // Only reopening the top window is ignored; a window deeper in the stack is pushed again
        // and ends up in the stack twice.
        if (Param != null && Param.Equals(windowobj))
        {
            // 이미 존재하는 윈도우는 중복 호출하지 않는다.
            return;
        }

        // 누적해서 윈도우가 열리도록 수정
        DoOpenWindow(windowobj, args, bBG);
    }
    #endregion







}
