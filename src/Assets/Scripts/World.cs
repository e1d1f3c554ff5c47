/*
 * Keeps the block grid on both sides of the network. The server loads or generates the world file,
 * keeps BlockData by cell, checks place and destroy commands and counts blocks placed per player.
 * It saves on a timer and on stop, and sends each change to clients by RPC. Each client asks for a
 * full snapshot on start and builds Block objects in batches across frames. RPCs that arrive
 * meanwhile take precedence over the snapshot for the cells they touch, and OnClientLoad fires
 * when building ends.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Mirror;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(TerrainGenerator))]
public class World : NetworkBehaviour
{
    public static World instance;

    public static UnityEvent OnClientLoad = new UnityEvent();

    [Header("Size")]
    [SyncVar] public int worldWidth;
    [SyncVar] public int worldHeight;

    [Header("Client")]
    [Tooltip("How many blocks the client makes each frame while loading the world.")]
    public int blocksPerFrame = 500;
    [HideInInspector] public bool clientLoaded;
    [HideInInspector] public float loadProgress;
    public Dictionary<BlockCoords, Block> clientBlocks = new Dictionary<BlockCoords, Block>();
    /// <summary>
    /// Cells destroyed by RPC before the snapshot finished loading, so that Client_LoadWorld does
    /// not rebuild them; emptied on each OnStartClient.
    /// </summary>
    HashSet<BlockCoords> destroyedWhileLoading = new HashSet<BlockCoords>();

    Dictionary<BlockCoords, BlockData> serverBlocks = new Dictionary<BlockCoords, BlockData>();
    WorldData worldData;

    void Awake() {
        instance = this;
    }

    /// <summary>
    /// OnClientLoad is static, so without this it would keep listeners from this scene's objects
    /// after this World is gone.
    /// </summary>
    void OnDestroy() {
        OnClientLoad.RemoveAllListeners();
    }

    #region Server
    public override void OnStartServer() {
        ServerSettingsData settings = ServerSettings.settings;
        string path = Application.dataPath + "/" + settings.worldFileName;

        if (File.Exists(path)) worldData = WorldData.LoadFromFile(path);
        else worldData = WorldData.Create(path, GetComponent<TerrainGenerator>(), settings.terrainGen.worldWidth, settings.terrainGen.worldHeight, Random.Range(0, int.MaxValue));

        worldWidth = worldData.width;
        worldHeight = worldData.height;
        serverBlocks.Clear();
        foreach (KeyValuePair<BlockCoords, BlockData> block in worldData.BlockDataToDictKVP())
            serverBlocks[block.Key] = block.Value;

        // Names Server_Save by string, as does the CancelInvoke in OnStopServer, so both strings
        // must follow a rename.
        if (settings.autoSave) InvokeRepeating("Server_Save", settings.autoSaveInterval, settings.autoSaveInterval);
    }

    public override void OnStopServer() {
        CancelInvoke("Server_Save");
        Server_Save();
    }

    [Server]
    public void Server_Save() {
        worldData.blocks = new List<BlockData>(serverBlocks.Values).ToArray();
        worldData.Save();
        Debug.Log("World saved.");
    }

    public BlockData Server_GetBlock(BlockCoords coords) {
        return serverBlocks.TryGetValue(coords, out BlockData data) ? data : null;
    }

    [Command(requiresAuthority = false)]
    public void Cmd_PlaceBlock(string username, string blockName, BlockCoords coords) {
        // Columns run from -worldWidth/2 to +worldWidth/2 inclusive and rows from 0 to
        // worldHeight-1. With a width of 100, x = 50 passes and x = 51 is dropped; integer
        // division makes a width of 101 give the same range.
        if (coords.x < -worldWidth / 2 || coords.x > worldWidth / 2 || coords.y < 0 || coords.y >= worldHeight) return;
        // An occupied cell or an unknown block name is dropped with no reply to the caller.
        if (serverBlocks.ContainsKey(coords) || !Block.Exists(blockName)) return;

        BlockData data = new BlockData(blockName, coords) { placedBy = username };
        serverBlocks.Add(coords, data);

        // A null players array starts empty. A name's first block adds it with a count of 1, and
        // each later block swaps in a new entry with the count plus 1.
        List<WorldData.PlayerData> players = new List<WorldData.PlayerData>(worldData.players ?? new WorldData.PlayerData[0]);
        int index = players.FindIndex(p => p.name == username);
        if (index == -1) players.Add(new WorldData.PlayerData { name = username, statPlacedBlocks = 1 });
        else players[index] = new WorldData.PlayerData { name = username, statPlacedBlocks = players[index].statPlacedBlocks + 1 };
        worldData.players = players.ToArray();

        Rpc_PlaceBlock(data);
    }

    [Command(requiresAuthority = false)]
    public void Cmd_DestroyBlock(string username, BlockData data) {
        // Remove both checks and applies the change, so a cell that is already empty sends no RPC.
        if (serverBlocks.Remove(data.coords)) Rpc_DestroyBlock(data.coords);
    }

    [Command(requiresAuthority = false)]
    void Cmd_RequestWorld(NetworkConnectionToClient sender = null) {
        // sender is the requesting client's connection, filled in by the networking layer, so the
        // snapshot goes only to that client.
        Target_ReceiveWorld(sender, new List<BlockData>(serverBlocks.Values).ToArray());
    }
    #endregion

    #region Client
    public override void OnStartClient() {
        clientLoaded = false;
        loadProgress = 0;
        foreach (Block block in clientBlocks.Values)
            if (block != null) Destroy(block.gameObject);
        clientBlocks.Clear();
        destroyedWhileLoading.Clear();

        Cmd_RequestWorld();
    }

    public Block Client_GetBlock(BlockCoords coords) {
        return clientBlocks.TryGetValue(coords, out Block block) ? block : null;
    }

    public BlockData Client_GetBlockData(BlockCoords coords) {
        Block block = Client_GetBlock(coords);
        return block != null ? block.data : null;
    }

    [TargetRpc]
    void Target_ReceiveWorld(NetworkConnection conn, BlockData[] blocks) {
        StartCoroutine(Client_LoadWorld(blocks));
    }

    IEnumerator Client_LoadWorld(BlockData[] blocks) {
        // The world arrives over the network: the first blocks are made on the next frame.
        yield return null;
        for (int i = 0; i < blocks.Length; i++) {
            // Cells that RPCs broke or filled while the world was loading stay as the RPCs left them.
            if (!destroyedWhileLoading.Contains(blocks[i].coords) && !clientBlocks.ContainsKey(blocks[i].coords)) Client_MakeBlock(blocks[i]);
            loadProgress = (float)(i + 1) / blocks.Length;
            // Yields after every blocksPerFrame blocks. With 1200 blocks at 500 per frame it
            // yields after 500 and 1000, so building takes three frames after the first wait. A
            // value of 0 throws on the modulo.
            if ((i + 1) % blocksPerFrame == 0) yield return null;
        }

        // Also covers an empty snapshot, which skips the loop and would otherwise leave progress
        // at 0.
        loadProgress = 1;
        clientLoaded = true;
        OnClientLoad.Invoke();
    }

    Block Client_MakeBlock(BlockData data) {
        Block block = Block.Create(data.blockName);
        if (block == null) return null;
        block.transform.parent = transform;
        block.Init(data);
        clientBlocks[data.coords] = block;
        return block;
    }

    [ClientRpc]
    void Rpc_PlaceBlock(BlockData data) {
        Block block = Client_MakeBlock(data);
        if (block != null) block.Effects_Place();
    }

    [ClientRpc]
    void Rpc_DestroyBlock(BlockCoords coords) {
        // Recorded before the lookup because a cell the snapshot has not reached yet has no Block;
        // without this, loading would create that block afterwards.
        if (!clientLoaded) destroyedWhileLoading.Add(coords);
        Block block = Client_GetBlock(coords);
        if (block == null) return;
        clientBlocks.Remove(coords);
        block.DestroyBlock(true);
    }
    #endregion
}
