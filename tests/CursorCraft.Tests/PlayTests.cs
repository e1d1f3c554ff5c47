/*
 * Drives a hosted CursorCraft game through the scripted input and timing helpers of GameTest, and
 * checks what a player sees. It covers the loading screen, placing and breaking blocks under
 * permissions and brush size, the toolbar, chat and chat commands, camera limits, the minimap and
 * the HUD. Each test writes its preconditions, such as permission files or user data, before
 * calling Start or Host. It then advances time with Frames and asserts on game state, the chat log
 * or the rendered Screen text.
 */
using System;
using System.IO;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PlayTests : GameTest
{
    /// <summary>
    /// This property reads World.instance again on each use, so it always refers to the world of
    /// the session that is currently running.
    /// </summary>
    static World World => World.instance;

    [Fact]
    public void EnteringShowsLoadingThenTheWorldWithWelcomeAndFilePermissions()
    {
        // Ann starts with breakBlocks off and administrator on, and the last two asserts of this
        // test read both flags back.
        Permissions("Ann", new PlayerPermissions { breakBlocks = false, administrator = true });
        Start("-launch", "DontLaunch");
        User.ChangeData(new UserData { name = "Ann", color = Color.red });
        // The welcome message below ends in "Ann!", the same form the welcome for a player named
        // Zed takes, so the name it shows is the one given to ChangeData and not this later edit.
        User.data.name = "Ann!";
        bool loaded = false;
        Do("press Host");
        // The listener is added before any frame runs, so the load event, which has not yet
        // happened after the Host press, is still caught.
        World.OnClientLoad.AddListener(() => loaded = true);
        Frames(1);
        // After one frame the loading screen shows its text, followed by a parenthesised progress
        // part, and the client is not yet loaded.
        Assert.StartsWith("Loading world...\n(", GameObject.FindObjectOfType<LoadingScreen>().LoadingText.text);
        Assert.False(World.clientLoaded);
        Frames(90);
        Assert.True(loaded && World.clientLoaded);
        // A newly loaded camera sits at (0, 20, 0).
        Assert.Equal(new Vector3(0, 20, 0), Camera.main.transform.position);
        Assert.Equal("Welcome to the server, Ann!", Chat.Last());
        Assert.False(Local.permissions.breakBlocks);
        Assert.True(Local.permissions.administrator);
    }

    [Fact]
    public void PlacingAndBreakingFollowPermissionsAndTheBrush()
    {
        Host();
        Do("slide BrushSlider 3");
        Assert.Equal(3, Local.BrushSize);
        Assert.Contains("BrushSizeText: 3", Screen);
        BlockCoords cell = Point(0, 35);
        int before = World.clientBlocks.Count;
        Do("click 1");
        // Brush size 3 places exactly the cells of DrawCircleBlockCoords(cell, 6), and breaking
        // with the same brush removes the same number again.
        Assert.Equal(PixelHelper.DrawCircleBlockCoords(cell, 6).Count, World.clientBlocks.Count - before);
        Do("click 0");
        Assert.Equal(before, World.clientBlocks.Count);

        Do("slide BrushSlider 1");
        Local.permissions.placeBlocks = false;
        // With placeBlocks off, the right click places nothing and a notice appears on screen
        // instead.
        Do("click 1", "");
        Assert.Null(World.Client_GetBlock(cell));
        Assert.Contains("You don't have permission to place blocks.", Screen);
        Local.permissions.placeBlocks = true;
        Local.permissions.breakBlocks = false;
        // Placing is allowed again but breaking is not, so the newly placed block survives the
        // left click.
        Do("click 1", "click 0", "");
        Assert.NotNull(World.Client_GetBlock(cell));
        Assert.Contains("You don't have permission to break blocks.", Screen);
    }

    [Fact]
    public void OtherPlayersBlocksBreakOnlyWithBreakOthersBlocks()
    {
        // Bob gets his own entry, while Ann, the host, is left to the other set, which turns
        // breakOthersBlocks off.
        Permissions("Bob", new PlayerPermissions(), new PlayerPermissions { breakOthersBlocks = false });
        Host();
        BlockCoords bobs = Point(0, 35);
        // The block is placed in Bob's name with the first toolbar block, so Ann's left click on
        // it is refused.
        World.Cmd_PlaceBlock("Bob", Local.Toolbar[0].name, bobs);
        Do("click 0", "");
        Assert.NotNull(World.Client_GetBlock(bobs));
        Assert.Contains("You cannot break other players' blocks.", Screen);
        BlockCoords own = Point(2, 35);
        // Ann's own block in a different cell can still be placed and then broken.
        Do("click 1", "click 0", "");
        Assert.Null(World.Client_GetBlock(own));
    }

    [Fact]
    public void ToolbarSelectionWrapsAndHighlightsItsSlot()
    {
        Host();
        UIToolbarSlot[] slots = GameObject.FindObjectsOfType<UIToolbarSlot>();
        // Returns the index of the slot drawn in its selected colour, or -1 if no slot has that
        // colour.
        int Selected() => Array.FindIndex(slots, s => s.BackgroundImage.color == s.SelectedColor);
        Assert.Equal(0, Selected());
        // Q from slot 0 wraps backwards to index 3, and E from there wraps forward to 0.
        Do("key Q");
        Assert.Equal(3, Selected());
        Do("key E");
        Assert.Equal(0, Selected());
        // Number keys count from one, so Alpha3 selects index 2, and pressing slot 2 selects index
        // 1.
        Do("key Alpha3");
        Assert.Equal(2, Selected());
        Do("press Slot(Clone) 2");
        Assert.Equal(1, Selected());
        BlockCoords cell = Point(0, 35);
        Do("click 1");
        // The block in slot index 1 is dirt.
        Assert.Equal("dirt", World.Client_GetBlockData(cell).blockName);
    }

    [Fact]
    public void ChatShowsMessagesInThePlayersColourAndNeedsPermission()
    {
        Host();
        Say("hello");
        // Ann's red colour becomes the hex tag #FF0000 around "<Ann> message".
        Assert.Equal("<color=#FF0000><Ann> hello</color>", Chat.Last());
        Assert.Contains("<Ann> hello", Screen);
        Say("<b>hi");
        // A leading "<" is wrapped in noparse, so the player's text cannot open a rich text tag.
        Assert.Equal("<color=#FF0000><Ann> <noparse><</noparse>b>hi</color>", Chat.Last());
        ChatService.instance.SendPlayerMessage("Ann", new string('x', 400));
        // A 400-character message arrives cut to 350 characters inside the colour wrapper.
        Assert.Equal(350, Chat.Last().Length - "<color=#FF0000><Ann> </color>".Length);

        Local.permissions.sendChatMessage = false;
        Frames(1);
        // One frame after sendChatMessage is turned off, the input shows a disabled placeholder,
        // and messages from Ann no longer reach the chat.
        Assert.Contains("Placeholder: <color=#FF0000>Chat disabled", Screen);
        ChatService.instance.SendPlayerMessage("Ann", "ignored");
        Assert.DoesNotContain(Chat, m => m.Contains("ignored"));
    }

    [Fact]
    public void ChatLogIsReplayedToANewcomer()
    {
        // The message is sent on a dedicated server before any client joins, and the joining
        // client must receive it exactly once.
        Start("-batchmode", "-nographics");
        ChatService.instance.Server_SendMessage("said before");
        CCNetworkManager.JoinServer("localhost");
        Frames(2);
        Assert.Equal(new[] { "said before" }, Chat.Where(m => m == "said before"));
    }

    [Fact]
    public void ChatCommandsAnswerAndPermChangesAreSaved()
    {
        Permissions("Ann", new PlayerPermissions { administrator = true });
        Host();
        Say("/help");
        // Help lists admin-only commands with an "(ADMIN)" prefix for an administrator.
        Assert.Contains("(ADMIN) /kick", Chat.Last());
        Say("/dance");
        Assert.StartsWith("Command not found", Chat.Last());
        Say("/w Ann <b>psst");
        // Whisper text is escaped in the same way as normal chat.
        Assert.Equal("<i>Ann whispers: <noparse><</noparse>b>psst</i>", Chat.Last());
        Say("/w Bob psst");
        Assert.Equal("Player not found", Chat.Last());
        Say("/w Ann");
        Assert.Equal("Message cannot be blank", Chat.Last());

        Say("/perm Ann placeBlocks false");
        Assert.False(Local.permissions.placeBlocks);
        // /perm changes the live permissions and writes them to player_permissions.json.
        Assert.Contains("\"placeBlocks\":false", File.ReadAllText(Path.Combine(data, "player_permissions.json")));
        BlockCoords cell = Point(0, 35);
        Do("click 1");
        Assert.Null(World.Client_GetBlock(cell));

        Say("/perm Ann administrator false");
        Say("/help");
        Assert.DoesNotContain("/kick", Chat.Last());
        Say("/kick Ann");
        // Once administrator is off, /help hides /kick and running it is refused with the admin
        // message.
        Assert.Equal("<color=#FF0000>This command requires admin priviledges</color>", Chat.Last());
        Local.permissions.administrator = true;
        Say("/kick Ann");
        // Kicking oneself disconnects the local client.
        Assert.False(NetworkClient.active);
    }

    [Fact]
    public void PermOnAPlayerWithoutAnEntryLeavesTheDefaults()
    {
        // Only Bob has an entry, so Ann, the host, runs /perm under the other set, which makes her
        // an administrator.
        Permissions("Bob", new PlayerPermissions(), new PlayerPermissions { administrator = true });
        Host();
        Say("/perm Ann placeBlocks false");
        PermissionSettings saved = JsonUtility.FromJson<PermissionSettings>(File.ReadAllText(Path.Combine(data, "player_permissions.json")));
        Assert.True(saved.defaultPermissions.placeBlocks);
        // /perm adds a new entry for Ann and leaves the default set's placeBlocks true.
        Assert.False(saved.playerSpecificPermissions.Single(p => p.playerName == "Ann").permissions.placeBlocks);
        Assert.False(Local.permissions.placeBlocks);
    }

    [Fact]
    public void CameraMovesAndZoomsInsideTheWorld()
    {
        Host();
        Camera camera = Camera.main;
        // None of these steps moves the camera from its start position.
        Do("key W x", "key Foo", "mouse 1", "");
        Assert.Equal(new Vector3(0, 20, 0), camera.transform.position);
        Do("scroll 1", "scroll 1");
        Frames(120);
        // Two scroll steps zoom in to an orthographic size of about 5, compared at one decimal
        // place.
        Assert.Equal(5, camera.orthographicSize, 1);
        Do("key D 30");
        Frames(30);
        Assert.Equal(2.5f, camera.transform.position.x, 1);
        Do("key RightArrow 600", "key UpArrow 600");
        Frames(600);
        // Panning stops where the view edge meets the world bound plus 0.5, for example size 5 and
        // aspect 2 give x = 20 − 10 + 0.5 = 10.5, and the top bound is 40 − size + 0.5.
        Assert.Equal(20 - camera.orthographicSize * camera.aspect + 0.5f, camera.transform.position.x, 2);
        Assert.Equal(40 - camera.orthographicSize + 0.5f, camera.transform.position.y, 2);
        Do("key LeftControl 30");
        Frames(90);
        // Holding LeftControl zooms back out beyond size 9.
        Assert.True(camera.orthographicSize > 9);
    }

    [Fact]
    public void MinimapDrawsTheWorldAndPlayersAndMovesTheCamera()
    {
        Host();
        Frames(120);
        Texture2D map = MinimapRenderer.texture;
        // The top row of the minimap (y 199) is cyan sky, and the bottom row takes the minimap
        // colour of the ground block at (0, 0).
        Assert.Equal(Color.cyan, map.GetPixel(100, 199));
        BlockData ground = World.Client_GetBlockData(new BlockCoords(0, 0));
        Assert.Equal(Block.Load(ground.blockName).minimapColor, map.GetPixel(100, 0));
        Image icon = GameObject.FindObjectsOfType<Image>().Single(i => i.name == "PlayerIcon(Clone)");
        Assert.Equal(Local.PlayerColor, icon.color);

        Do("scroll 1", "scroll 1");
        Frames(120);
        Do("mouse 1120 660", "press Minimap");
        // After zooming in, a click on the minimap at (1120, 660) moves the camera to (-10, 30,
        // 0).
        Assert.Equal(new Vector3(-10, 30, 0), Camera.main.transform.position);
    }

    [Fact]
    public void HudModesActivityLogPingAndCursor()
    {
        Host();
        PlayerUI hud = PlayerUI.instance;
        // F2 cycles through general UI hidden, then both panels hidden, then both shown again.
        Do("key F2", "");
        Assert.False(hud.GeneralUI.activeSelf);
        Assert.True(hud.ImporantUI.activeSelf);
        Do("key F2", "");
        Assert.False(hud.ImporantUI.activeSelf);
        Do("key F2", "");
        Assert.True(hud.GeneralUI.activeSelf && hud.ImporantUI.activeSelf);
        Assert.Contains("Ping: 0 ms", Screen);

        UIActivityLog.AddLog("same", Color.red);
        UIActivityLog.AddLog("same", Color.red);
        for (int i = 0; i < 6; i++) UIActivityLog.AddLog("log " + i, Color.white);
        Frames(1);
        string log = UIActivityLog.instance.UIText.text;
        // After eight entries the log keeps five lines, so the two "same" entries are pushed out;
        // after 310 more frames it is empty.
        Assert.Equal(5, log.Split('\n').Length - 1);
        Assert.DoesNotContain("same", log);
        Frames(310);
        Assert.Equal("", UIActivityLog.instance.UIText.text);

        Do("mouse 100 200");
        // The local cursor object follows the mouse in world space, and its own username label is
        // empty but coloured red.
        Assert.Equal(Camera.main.ScreenToWorldPoint(new Vector3(100, 200, 0)), Local.transform.position);
        Assert.Equal("", Local.UsernameText.text);
        Assert.Equal(Color.red, Local.UsernameText.color);
    }
}
