using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game through the example's start, on a fresh data folder, with the list server stand-in beside it.</summary>
public abstract class GameTest : IDisposable
{
    protected const int ListPort = 18889;
    /// <summary>
    /// Static, so one listener serves every test in the process. The ??= below starts it on first
    /// use only, and it is never stopped here.
    /// </summary>
    static HttpListener listServer;
    protected readonly string data = Directory.CreateTempSubdirectory("cursorcraft").FullName;

    protected GameTest()
    {
        Environment.SetEnvironmentVariable("SERVER_LIST_ADDRESS", "http://127.0.0.1:" + ListPort);
        listServer ??= ListServerHost.Start(ListPort, Constants.SERVER_LIST_COMMKEY);
        Settings(s => { });
    }

    /// <summary>Writes server_settings.json: a small world unless the test changes it.</summary>
    protected void Settings(Action<ServerSettingsData> change)
    {
        ServerSettingsData settings = new ServerSettingsData();
        // A 40×40 world keeps loading short. Tests depend on its size: x runs from -20 to 19 and y
        // from 0 to 39, which is 1600 cells.
        settings.terrainGen.worldWidth = settings.terrainGen.worldHeight = 40;
        change(settings);
        File.WriteAllText(Path.Combine(data, "server_settings.json"), JsonUtility.ToJson(settings));
    }

    protected void Permissions(string name, PlayerPermissions permissions, PlayerPermissions defaults = null) =>
        File.WriteAllText(Path.Combine(data, "player_permissions.json"), JsonUtility.ToJson(new PermissionSettings
        {
            defaultPermissions = defaults ?? new PlayerPermissions(),
            playerSpecificPermissions = new List<PlayerSpecificPermissions> { new PlayerSpecificPermissions { playerName = name, permissions = permissions } }
        }));

    protected void Start(params string[] flags)
    {
        // The data folder goes first; the test's own flags follow it.
        CursorCraftStart.Setup(new[] { "-datapath", data }.Concat(flags).ToArray());
        Frames(30);
    }

    /// <summary>A player named name hosts from the menu and waits until the world is loaded and the camera settled.</summary>
    protected void Host(string name = "Ann")
    {
        Start("-launch", "DontLaunch");
        User.ChangeData(new UserData { name = name, color = Color.red });
        Do("press Host");
        Frames(90);
    }

    protected static void Frames(int count) => CursorCraftStart.Frame(count);

    /// <summary>Runs frames in real time, as the start does, until another process's answer has come (at most 20 s).</summary>
    protected static void Until(Func<bool> done)
    {
        // 1200 rounds of a 16 ms sleep plus one frame come to roughly 20 s before the assert
        // fails.
        for (int i = 0; !done(); i++)
        {
            Assert.True(i < 1200, "timed out");
            Frames(1);
            System.Threading.Thread.Sleep(16);
        }
    }

    /// <summary>Types lines as a player would, one frame each.</summary>
    protected static void Do(params string[] lines)
    {
        foreach (string line in lines)
        {
            CursorCraftStart.Apply(line);
            Frames(1);
        }
    }

    protected static void Say(string message) => Do("select MessageField", "type " + message, "key Return");

    protected static string Screen => CursorCraftStart.Screen();
    protected static Player Local => Player.GetLocal();
    protected static string[] Chat => ChatService.instance.ChatLogs;

    /// <summary>Moves the mouse over a world point; returns the cell the cursor is on.</summary>
    protected static BlockCoords Point(float x, float y)
    {
        Vector3 screen = Camera.main.WorldToScreenPoint(new Vector3(x, y, 0));
        Do($"mouse {screen.x} {screen.y}");
        // Returns where the cursor actually ended up, rounded to a cell, not the requested point.
        return new BlockCoords((int)Mathf.Round(Local.transform.position.x), (int)Mathf.Round(Local.transform.position.y));
    }

    /// <summary>Posts to the list server as another game server or a browser would.</summary>
    protected static string ListServer(string path, params (string, string)[] fields)
    {
        using HttpClient client = new HttpClient();
        // serverKey is always appended. A caller that also passes serverKey makes ToDictionary
        // throw on the duplicate key.
        Dictionary<string, string> form = fields.Append(("serverKey", Constants.SERVER_LIST_COMMKEY)).ToDictionary(f => f.Item1, f => f.Item2);
        return client.PostAsync($"http://127.0.0.1:{ListPort}/{path}", new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
    }

    public void Dispose()
    {
        // The game is stopped before its data folder is removed from under it.
        CursorCraftStart.Quit();
        Directory.Delete(data, true);
    }
}
