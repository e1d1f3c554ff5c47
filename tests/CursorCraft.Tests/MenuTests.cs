using System;
using System.IO;
using System.Linq;
using Mirror;
using UnityEngine;
using Xunit;

public class MenuTests : GameTest
{
    [Fact]
    public void BrowserListsFiltersAndJoinsServers()
    {
        Texture2D thumbnail = new Texture2D(64, 64);
        ListServer("add", ("serverUuid", "other"), ("serverName", "Far away"), ("serverPort", "7781"), ("serverPlayers", "2"), ("serverCapacity", "8"),
            ("serverExtras", Convert.ToBase64String(thumbnail.EncodeToPNG())));
        try
        {
            Start("-launch", "DontLaunch");
            Do("press Servers");
            Frames(30);
            Assert.Contains("ServerStatus: 1 servers online.", Screen);
            Assert.Contains("<size=16>Far away</size>\n<color=#969696>127.0.0.1:7781</color>", Screen);
            Assert.Contains("PlayerCount: 2/8", Screen);
            Assert.Contains("Thumbnail: image Thumbnail.png", Screen);
            // Filtering covers the address as well as the name: "zzz" hides the entry and "127.0"
            // brings it back.
            Do("select Search", "type zzz");
            Assert.DoesNotContain("PlayerCount", Screen);
            Do("type 127.0");
            Assert.Contains("PlayerCount: 2/8", Screen);

            Do("press JoinServer");
            Assert.Equal(("127.0.0.1", 7781), (CCNetworkManager.instance.networkAddress, (int)CCNetworkManager.instance.webTransport.port));
        }
        finally { ListServer("remove", ("serverUuid", "other")); }
    }

    [Fact]
    public void BrowserGetsNoListWithAWrongKey()
    {
        using var other = ListServerHost.Start(ListPort + 1, "another key");
        Environment.SetEnvironmentVariable("SERVER_LIST_ADDRESS", "http://127.0.0.1:" + (ListPort + 1));
        Start("-launch", "DontLaunch");
        Do("press Servers");
        Frames(30);
        Assert.Contains("ServerStatus: Initializing", Screen);
        Assert.DoesNotContain("PlayerCount", Screen);
    }

    [Fact]
    public void JoiningShowsBadHostnamesAndConnectionErrors()
    {
        Start("-launch", "DontLaunch");
        Do("select Address", "type bad host", "press Join");
        Assert.Contains("JoinError: Invalid hostname", Screen);
        // Apply is called without Frames so the loading text can be read after exactly one frame.
        // The refusal only shows on the frame after. 7778 is the port used when none is typed.
        CursorCraftStart.Apply("type localhost");
        CursorCraftStart.Apply("press Join");
        Frames(1);
        Assert.Equal("Connecting to server...\n(localhost:7778)", GameObject.FindObjectOfType<LoadingScreen>().LoadingText.text);
        Frames(1);
        Assert.Contains("JoinError: Connection refused", Screen);
        Assert.False(NetworkClient.active);
    }

    [Fact]
    public void CustomisationIsValidatedSavedAndUsedOnJoin()
    {
        Start("-launch", "DontLaunch");
        Do("press Customize", "select Username", "type Bob the builder!", "slide Red 0", "slide Green 1", "slide Blue 0");
        Frames(30);
        // Only letters and digits are kept: "Bob the builder!" becomes "Bobthebuilder".
        Assert.Contains("Username: Bobthebuilder", Screen);
        Assert.Equal(Color.green, GameObject.FindObjectOfType<CursorController>().CursorSprite.color);

        // A fresh start has to pick up the saved name and colour.
        Start("-launch", "DontLaunch");
        Do("press Host");
        Frames(5);
        Assert.Equal(("Bobthebuilder", Color.green), (Local.Username, Local.PlayerColor));
        Assert.Equal(Color.green, Local.controller.CursorSprite.color);
    }

    [Fact]
    public void ServerHistoryIsReadAtStartAndSavedBack()
    {
        Start("-launch", "DontLaunch");
        string history = "{\"items\":[{\"iconData\":\"\",\"address\":\"example.org\"}]}";
        PlayerPrefs.SetString("ServerHistory", history);
        // The second start reads the history that was just written. It is then overwritten with
        // "{}" so that Save can only restore it from the loaded copy.
        Start("-launch", "DontLaunch");
        PlayerPrefs.SetString("ServerHistory", "{}");
        ServerHistory.Save();
        Assert.Equal(history, PlayerPrefs.GetString("ServerHistory"));
    }

    [Fact]
    public void MenuPagesSwitchAndFadeAndTheLinkOpens()
    {
        Start("-launch", "DontLaunch");
        Assert.Contains("Title: CursorCraft", Screen);
        Do("press Servers");
        Frames(60);
        Assert.DoesNotContain("Title", Screen);
        Assert.Contains("ServerStatus", Screen);
        Assert.Equal(-400, GameObject.FindObjectOfType<BackgroundShift>().GetComponent<RectTransform>().anchoredPosition.x, 0);
        Assert.Equal(900, GameObject.FindObjectOfType<ScaleManager>().GetComponent<RectTransform>().sizeDelta.x, 0);

        StringWriter output = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(output);
        Do("press Website");
        Console.SetOut(console);
        Assert.Contains("Opening URL: https://", output.ToString());
    }

    [Fact]
    public void MusicCyclesWithTheSavedVolumeButNotWithoutGraphics()
    {
        // The settings sit as a JSON string inside PlayerPrefs.json, which is why the quotes are
        // escaped twice.
        File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"), "{\"PlayerSettings\":\"{\\\"volume\\\":0.5}\"}");
        Start("-launch", "DontLaunch");
        Assert.Equal(0.5f, AudioListener.volume);
        AudioSource music = GameObject.FindObjectOfType<MusicController>().GetComponent<AudioSource>();
        Assert.Equal("Song 1", music.clip.name);
        // 200 frames are enough for each song to end and the next one to start.
        Frames(200);
        Assert.Equal("Song 2", music.clip.name);
        Frames(200);
        Assert.Equal("Song 1", music.clip.name);

        Start("-launch", "DontLaunch", "-nographics");
        Assert.False(GameObject.FindObjectOfType<MusicController>());
    }
}
