// Windows stack over each other: the one beneath hides, and closing the top one reopens it after the close time.
using UnityEngine;
using Xunit;

public class WindowTests : GameTest
{
    [Fact]
    public void ClosingTheTopWindowReopensTheOneBeneathAfterTheCloseTime()
    {
        ToTitle();
        TitleController title = Find<TitleController>();
        // Opening the exit window over the support window hides the support window.
        WindowManager.Instance.OpenWindow(title.objWindowSupport);
        WindowManager.Instance.OpenWindow(title.objWindowExit);
        Assert.False(title.objWindowSupport.activeSelf);
        Assert.True(title.objWindowExit.activeSelf);

        WindowManager.Instance.CloseWindow();
        // At 0.2 seconds the closing exit window is still shown; by 0.5 seconds it is gone and the
        // support window is back as the open window.
        Wait(0.2f);
        Assert.True(title.objWindowExit.activeSelf);
        Assert.False(title.objWindowSupport.activeSelf);
        Wait(0.3f);
        Assert.False(title.objWindowExit.activeSelf);
        Assert.True(title.objWindowSupport.activeSelf);
        Assert.Same(title.objWindowSupport, WindowManager.Instance.GetOpenWindow());
    }

    [Fact]
    public void AWindowOpenedAgainWhileItClosesStaysOpenAndKeepsThePlayPaused()
    {
        ToLevel(1);
        Cmd("call UIManager WindowOpen window_pause");
        Wait(1);
        // The pause window is reopened 0.1 seconds into its close; it must stay open and the game
        // must stay in Popup.
        UIManager.Instance.WindowClose();
        Wait(0.1f);
        Cmd("call UIManager WindowOpen window_pause");
        Wait(0.5f);
        Assert.True(UIManager.Instance.objWindowPause.activeSelf);
        Assert.Equal(GameState.Popup, GamePlay.Instance.currentState);
    }
}
