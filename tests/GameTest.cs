// Shared set-up for the tests: a fresh game booted by the host's own scene builders, its data in a temp folder.
using System;
using System.IO;
using System.Text.Json.Nodes;
using Host;
using UnityEngine;
using UnityStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
    static readonly string[] SettingNames = { "APP_VERSION", "PRODUCT_NAME", "FB_USER", "FB_FRIENDS_FILE", "BACKEND_DB", "FILES_ROOT" };

    protected readonly string Dir;

    protected GameTest()
    {
        Dir = Path.Combine(Path.GetTempPath(), "jelly-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Dir);
        foreach (string name in SettingNames)
        {
            Environment.SetEnvironmentVariable(name, null);
        }
        GamePlay.isMEMode = false;
        UnityEngine.Random.InitState(7);
    }

    public void Dispose()
    {
        Player.Reset(Dir);
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }

    /// <summary>Boots scene 0 as the host does, with no frames run yet.</summary>
    protected void Boot()
    {
        Program.Boot(Dir);
    }

    protected static string Cmd(string line)
    {
        var output = new StringWriter();
        Commands.Execute(line, output);
        return output.ToString();
    }

    protected static void Wait(float seconds)
    {
        Commands.Wait(seconds);
    }

    /// <summary>Runs frames until the condition holds, at most the given seconds of game time.</summary>
    protected static bool Until(Func<bool> condition, float seconds = 20)
    {
        for (int i = 0; i < seconds * 60; i++)
        {
            if (condition()) return true;
            Player.Frame();
        }
        return condition();
    }

    /// <summary>The server stand-in's tables and datasets as stored.</summary>
    protected static JsonNode Db()
    {
        return JsonNode.Parse(File.ReadAllText(Backend.Server.DbPath));
    }

    protected static T Find<T>() where T : UnityEngine.Object
    {
        return UnityEngine.Object.FindObjectOfType<T>();
    }

    protected static GameObject Go(string name)
    {
        return Commands.FindObject(name);
    }

    protected void ToTitle()
    {
        Boot();
        Assert.True(Until(() => Find<TitleController>() != null && Singleton<CognitoManager>.Instance.IsSyncDone
            && Singleton<JalsaVia>.Instance.IsGetVersionDone && !Find<TitleController>().objWindowLoading.activeSelf));
    }

    protected void ToMap()
    {
        ToTitle();
        Cmd("call TitleController StartStageSelect");
        Assert.True(Until(() => Find<SelectController>() != null));
        Wait(1);
    }

    /// <summary>Opens the level's play window on the map and plays it, as a player would.</summary>
    protected void ToLevel(int level)
    {
        ToMap();
        CloseWindows();
        Cmd("click level" + level.ToString("D3"));
        Cmd("call SelectController OnMenuClicked play_bnt_play");
        Assert.True(Until(() => Find<GamePlay>() != null && GamePlay.Instance.currentState == GameState.Playing));
    }

    protected static void CloseWindows()
    {
        while (WindowManager.Instance.GetOpenWindow() != null)
        {
            WindowManager.Instance.CloseWindow();
            Wait(0.5f);
        }
    }
}
