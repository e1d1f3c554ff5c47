/*
 * Checks the server side of CursorCraft: writing and reading the settings file, generating, saving
 * and reloading the world, the rules for placing blocks, autosave, the list-server entry, hosting,
 * disconnecting, and a player joining a server that runs as a separate process. Tests pick the
 * mode through Start arguments ("-batchmode -nographics" for a dedicated server, "-launch
 * DontLaunch" for the menu) or through Host. Settings adjusts server_settings.json before a start,
 * and results are read back from files under the data directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ServerTests : GameTest
{
    [Fact]
    public void DedicatedServerMakesOrReadsItsSettingsAndLoadsTheGame()
    {
        // With no settings file, a dedicated start writes a new one and loads the Game scene with
        // a world 250 wide.
        File.Delete(Path.Combine(data, "server_settings.json"));
        Start("-batchmode", "-nographics");
        Assert.True(File.Exists(Path.Combine(data, "server_settings.json")));
        Assert.True(NetworkServer.active);
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        Assert.Equal(250, World.instance.worldWidth);
        // Quit ends the running session so that a second Start can follow within the same test.
        CursorCraftStart.Quit();

        Settings(s => { s.serverPort = 7790; s.playerLimit = 3; });
        Start("-batchmode", "-nographics");
        Assert.Equal(3, CCNetworkManager.instance.maxConnections);
        // playerLimit becomes maxConnections, and serverPort becomes the web transport port.
        Assert.Equal(7790, CCNetworkManager.instance.webTransport.port);
    }

    [Fact]
    public void WorldIsGeneratedLoadedByTheClientAndSavedWithItsPlacedBlocks()
    {
        Host();
        WorldData saved = WorldData.LoadFromFile(Path.Combine(data, "world"));
        Assert.True(World.instance.clientLoaded);
        Assert.Equal(saved.blocks.Length, World.instance.clientBlocks.Count);
        // The client's loaded world must match the saved generated world block for block.
        Assert.All(saved.blocks, b => Assert.Equal(b.blockName, World.instance.Client_GetBlockData(b.coords).blockName));

        BlockCoords cell = Point(3, 35);
        Do("click 1");
        Assert.Equal("grass", World.instance.Client_GetBlockData(cell).blockName);
        Do("click 0");
        // Breaking removes the block from both the client and the server maps.
        Assert.Null(World.instance.Client_GetBlock(cell));
        Assert.Null(World.instance.Server_GetBlock(cell));
        Do("click 1");
        CursorCraftStart.Quit();

        saved = WorldData.LoadFromFile(Path.Combine(data, "world"));
        // Two placements by Ann are counted in her saved statPlacedBlocks, and after a restart the
        // block remembers that Ann placed it.
        Assert.Equal(2, saved.players.Single(p => p.name == "Ann").statPlacedBlocks);
        Start("-batchmode", "-nographics");
        Assert.Equal("Ann", World.instance.Server_GetBlock(cell).placedBy);
    }

    [Fact]
    public void BlocksBrokenWhileTheClientLoadsTheWorldAreNotMadeAgain()
    {
        Start("-launch", "DontLaunch");
        Do("press Host");
        // The wait ends once loading has begun, while the client may not yet hold every block.
        Until(() => World.instance.loadProgress > 0);
        World world = World.instance;
        // Scans columns x = -20..19 and rows y = 0..39 (for example i = 41 gives (-19, 1)) for a
        // block that the server has and the client has not yet received.
        BlockCoords cell = Enumerable.Range(0, 1600).Select(i => new BlockCoords(i % 40 - 20, i / 40)).First(c => world.Server_GetBlock(c) != null && world.Client_GetBlock(c) == null);
        world.Cmd_DestroyBlock("Bob", world.Server_GetBlock(cell));
        Frames(10);
        Assert.True(world.clientLoaded);
        // A block destroyed during loading must not appear on the client once loading is done.
        Assert.Null(world.Client_GetBlock(cell));
    }

    [Fact]
    public void WorldPlacesOnlyKnownBlocksOnFreeCellsInsideIt()
    {
        Settings(s => s.terrainGen.generateTerrain = false);
        Host();
        World world = World.instance;
        Assert.Empty(world.clientBlocks);
        // x 21, y 40 and y -1 lie outside the world, and "gold" is not a known block, so none of
        // these four places anything.
        world.Cmd_PlaceBlock("Ann", "grass", new BlockCoords(21, 5));
        world.Cmd_PlaceBlock("Ann", "grass", new BlockCoords(0, 40));
        world.Cmd_PlaceBlock("Ann", "grass", new BlockCoords(0, -1));
        world.Cmd_PlaceBlock("Ann", "gold", new BlockCoords(0, 5));
        Assert.Empty(world.clientBlocks);
        world.Cmd_PlaceBlock("Ann", "grass", new BlockCoords(-20, 39));
        world.Cmd_PlaceBlock("Bob", "stone", new BlockCoords(-20, 39));
        // A second placement on an occupied cell is ignored, and the first block and its owner
        // stay.
        Assert.Equal("Ann", world.Server_GetBlock(new BlockCoords(-20, 39)).placedBy);
        Assert.Equal("grass", world.Client_GetBlockData(new BlockCoords(-20, 39)).blockName);
    }

    [Fact]
    public void WorldAutosavesEveryInterval()
    {
        Settings(s => { s.terrainGen.generateTerrain = false; s.autoSaveInterval = 1; });
        Host();
        Do("mouse 640 360", "click 1");
        // The new block is not written at once but appears in the file after the autosave interval
        // has passed.
        Assert.Empty(WorldData.LoadFromFile(Path.Combine(data, "world")).blocks);
        Frames(60);
        Assert.Single(WorldData.LoadFromFile(Path.Combine(data, "world")).blocks);
    }

    [Fact]
    public void ServerEntryCarriesTheThumbnailFollowsJoinsAndIsRemovedOnStop()
    {
        Start("-batchmode", "-nographics");
        ServerListResponse list = JsonUtility.FromJson<ServerListResponse>(ListServer("list"));
        ServerDetails entry = list.servers.Single();
        // The default entry is named "My CursorCraft server" on port 7778 with 0 of 10 players.
        Assert.Equal(("My CursorCraft server", 7778, 0, 10), (entry.name, entry.port, entry.players, entry.capacity));
        Texture2D thumbnail = new Texture2D(1, 1);
        Assert.True(thumbnail.LoadImage(Convert.FromBase64String(entry.extras)));
        // extras holds a base64 image whose width is SERVER_THUMBNAIL_SIZE.
        Assert.Equal(Constants.SERVER_THUMBNAIL_SIZE, thumbnail.width);

        CCNetworkManager.JoinServer("localhost");
        Frames(2);
        Assert.Equal(1, JsonUtility.FromJson<ServerListResponse>(ListServer("list")).servers.Single().players);
        CCNetworkManager.instance.OnServerDisconnect(new NetworkConnectionToClient { connectionId = 9 });
        NetworkManager.singleton.StopClient();
        // The player count returns to 0 after these two steps.
        Assert.Equal(0, JsonUtility.FromJson<ServerListResponse>(ListServer("list")).servers.Single().players);
        CursorCraftStart.Quit();
        // Quitting removes the entry from the list.
        Assert.Equal(0, JsonUtility.FromJson<ServerListResponse>(ListServer("list")).count);
    }

    [Fact]
    public void HostStartsServerAndClientButNotOnTheBrowserBuild()
    {
        Host();
        Assert.True(NetworkServer.active && NetworkClient.isHostClient && Local != null);
        CursorCraftStart.Quit();

        Start("-launch", "DontLaunch", "-platform", "WebGLPlayer");
        // On the WebGLPlayer platform the menu has no button for starting a server.
        Assert.False(GameObject.FindObjectOfType<StartServerButton>());
    }

    [Fact]
    public void DisconnectStopsTheGameSavesTheWorldAndReturnsToTheMenu()
    {
        Host();
        // The old chat text is kept so the check can show that the next session writes to a new
        // chat widget.
        var oldChat = UIChatWidget.instance.MessageText;
        // The world file is removed so that its presence afterwards shows that the disconnect
        // saved it.
        File.Delete(Path.Combine(data, "world"));
        Do("press Disconnect");
        Assert.False(NetworkServer.active || NetworkClient.active);
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        Assert.True(File.Exists(Path.Combine(data, "world")));
        Do("press Host");
        Frames(90);
        Say("again");
        Assert.DoesNotContain("again", oldChat.text);
    }

    [Fact]
    public void PlayerInAnotherProcessJoinsPlacesChatsAndIsDroppedWhenTheServerStops()
    {
        Settings(s => s.serverPort = 17790);
        Start("-launch", "DontLaunch");
        bool started = false;
        using Process server = Process.Start(new ProcessStartInfo("dotnet", new[] { typeof(CursorCraftStart).Assembly.Location, "-batchmode", "-nographics", "-datapath", data })
            { RedirectStandardInput = true, RedirectStandardOutput = true });
        try
        {
            // "|=" keeps started true once any output line begins with "Server started".
            server.OutputDataReceived += (sender, line) => started |= line.Data?.StartsWith("Server started") == true;
            server.BeginOutputReadLine();
            Until(() => started);

            User.ChangeData(new UserData { name = "Zed", color = Color.green });
            CCNetworkManager.JoinServer("localhost", 17790);
            Until(() => World.instance && World.instance.clientLoaded && Chat.Contains("Welcome to the server, Zed!"));
            BlockCoords cell = Point(0, 35);
            Do("click 1");
            Say("hi");
            Until(() => World.instance.Client_GetBlock(cell) != null && Chat.Contains("<color=#00FF00><Zed> hi</color>"));

            // "quit" on the server's input stops it, and the client drops back to the Menu scene.
            server.StandardInput.WriteLine("quit");
            Until(() => SceneManager.GetActiveScene().name == "Menu");
            server.WaitForExit();
            // The world saved by the other process records the block placed by Zed at that cell.
            Assert.Contains($"\"placedBy\":\"Zed\",\"coords\":{{\"x\":{cell.x},\"y\":{cell.y}}}", File.ReadAllText(Path.Combine(data, "world")));
        }
        finally { if (!server.HasExited) server.Kill(); }
    }
}
