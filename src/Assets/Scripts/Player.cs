/*
 * Runs one networked cursor-player. The local instance sends its position to the server every
 * frame through Cmd_UpdatePosition, and remote copies copy the synced Position into their
 * transform. On local start it sends its name and color to the server. The server validates the
 * name, looks up permissions and announces the join in chat. Mouse input breaks or places blocks
 * around the rounded cursor position, with one World command per brush coordinate. Q, E and the
 * number keys change the toolbar slot shown by PlayerUI, and the static Find helpers scan every
 * Player in the scene.
 */
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Player : NetworkBehaviour
{
    [UnityEngine.RuntimeInitializeOnLoadMethod]
    private static void MouseEventInit()
    {
        // Registered once at startup, so the cursor is made visible again after every later scene
        // load.
        SceneManager.sceneLoaded += (scene, loadMode) =>
        {
            UnityEngine.Cursor.visible = true;
        };
    }

    [Header("Network")]
    [HideInInspector, SyncVar] public Vector2 Position;
    [SyncVar] public PlayerPermissions permissions;
    [SyncVar] public string Username;
    [SyncVar] public Color PlayerColor;

    [Header("Brush")]
    [Range(1, 50)] public int BrushSize = 1;

    [Header("Toolbar")]
    public Block[] Toolbar;

    private int selectedItem;

    [Header("Controller")]
    public CursorController controller;

    [Header("UI")]
    public int localPlayerLayer;
    public Canvas canvas;
    public Text UsernameText;

    public static Player Find(string name)
    {
        // Linear scan of all Player objects on each call; with duplicate names the first one found
        // wins, and null is returned when none match.
        Player[] players = FindObjectsOfType<Player>();
        foreach (Player p in players)
            if (p.Username == name)
                return p;

        return null;
    }
    public static Player Find(NetworkConnection conn)
    {
        Player[] players = FindObjectsOfType<Player>();
        foreach (Player p in players)
            if (p.connectionToClient == conn)
                return p;

        return null;
    }

    public static Player GetLocal()
    {
        Player[] players = FindObjectsOfType<Player>();
        foreach (Player p in players)
            if (p.isLocalPlayer)
                return p;

        return null;
    }

    public override void OnStartLocalPlayer()
    {
        // The name is validated on the server in Cmd_InitPlayer; SelectItem(0) fills the toolbar
        // UI for the first time.
        Cmd_InitPlayer(User.data.name, User.data.color);
        SelectItem(0);
    }

    public void SelectItem(int item)
    {
        // Out-of-range values wrap: with 5 slots any item above 4 becomes 0 and any negative item
        // becomes 4, which makes Q and E cycle.
        if (item > Toolbar.Length - 1)
            item = 0;
        if (item < 0)
            item = Toolbar.Length - 1;

        selectedItem = item;

        PlayerUI.instance.UpdateToolbar(Toolbar, selectedItem);
    }

    public override void OnStartClient()
    {
        // Moves the local player's whole hierarchy onto localPlayerLayer so it can be told apart
        // from other players' objects.
        if (isLocalPlayer)
            SetLayerRecursively(gameObject, localPlayerLayer);
    }

    void SetLayerRecursively(GameObject obj, int newLayer)
    {
        obj.layer = newLayer;
        foreach (Transform t in obj.transform)
            SetLayerRecursively(t.gameObject, newLayer);
    }

    private void Update()
    {
        if (NetworkClient.active)
        {
            // Sync
            controller.Enabled = isLocalPlayer;
            // The local instance sends one position command per frame; every other copy just
            // follows the synced Position.
            if (isLocalPlayer)
            {
                Client_LocalUpdatePosition();
                Client_LocalCheckInput();
            }
            else
                transform.position = Position;

            // Update visual
            Client_UpdateVisual();
        }
    }

    [Command]
    void Cmd_InitPlayer(string username, Color color)
    {
        // Permissions are looked up with the validated name, so this assignment must come first.
        Username = User.ValidateName(username);
        PlayerColor = color;
        permissions = PermissionManager.GetPlayerPermissions(Username);

        ChatService.instance.Server_SendMessageToClient(connectionToClient, "Welcome to the server, " + Username + "!");
        ChatService.instance.Server_SendToEveryoneExcept(connectionToClient, Username + " joined the server");
    }

    [Command]
    void Cmd_UpdatePosition(Vector2 pos)
    {
        Position = pos;
    }

    [Client]
    void Client_UpdateVisual()
    {
        Color c = PlayerColor;
        controller.CursorSprite.color = c;
        // The local player's own label is left empty.
        UsernameText.text = isLocalPlayer ? "" : Username;
        UsernameText.color = c;
    }

    [Client]
    void Client_LocalCheckInput()
    {
        // Mouse actions are ignored over UI or when the window is unfocused; holding both buttons
        // does neither.
        if (!EventSystem.current.IsPointerOverGameObject() && Application.isFocused)
        {
            bool left = Input.GetMouseButton(0) && !Input.GetMouseButton(1);
            bool right = Input.GetMouseButton(1) && !Input.GetMouseButton(0);

            if (left)
            {
                Input_BreakBlock();
            }
            else if (right)
            {
                Input_PlaceBlock();
            }
        }

        // Slot keys are ignored while the chat widget is active, so typing does not change the
        // slot.
        if (Input.anyKey && !UIChatWidget.instance.active)
        {
            if (Input.GetKeyDown(KeyCode.Q))
                SelectItem(selectedItem - 1);
            if (Input.GetKeyDown(KeyCode.E))
                SelectItem(selectedItem + 1);

            KeyCode[] keys = new KeyCode[] { KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4, KeyCode.Alpha5, KeyCode.Alpha6, KeyCode.Alpha7, KeyCode.Alpha8, KeyCode.Alpha9, KeyCode.Alpha0 };

            // Bound is the smaller of the toolbar size and 10 keys: Alpha1 selects slot 0 and
            // Alpha0 selects slot 9.
            for (int i = 0; i < (Toolbar.Length < keys.Length ? Toolbar.Length : keys.Length); i++)
            {
                if (Input.GetKeyDown(keys[i]))
                    SelectItem(i);
            }
        }
    }

    void Input_BreakBlock()
    {
        // Rounds to the nearest block, e.g. cursor (3.6, -1.2) gives block (4, -1).
        BlockCoords origin = new BlockCoords((int)Mathf.Round(transform.position.x), (int)Mathf.Round(transform.position.y));
        // Size 1 is a single block; larger sizes pass BrushSize * 2 to PixelHelper to get a circle
        // of coordinates.
        BlockCoords[] coords = BrushSize == 1 ? new BlockCoords[] { origin } : PixelHelper.DrawCircleBlockCoords(origin, BrushSize * 2).ToArray();

        if (coords.Length == 0)
            return;

        // Checked on the client before any command is sent, with one log line per attempt.
        if (!permissions.breakBlocks)
        {
            UIActivityLog.AddLog("You don't have permission to break blocks.", Color.red);
            return;
        }

        foreach (BlockCoords coord in coords)
        {
            Block block = World.instance.Client_GetBlock(coord);

            if (block != null)
            {
                // One destroy command per breakable block; each protected block adds its own log
                // line.
                if (block.canDestroy)
                    World.instance.Cmd_DestroyBlock(Username, block.data);
                else
                    UIActivityLog.AddLog("You cannot break other players' blocks.", Color.red);
            }
        }
    }
    void Input_PlaceBlock()
    {
        Block b = Toolbar[selectedItem];
        BlockCoords origin = new BlockCoords((int)Mathf.Round(transform.position.x), (int)Mathf.Round(transform.position.y));
        // Any size of 1 or less is a single block; larger sizes use the same circle as breaking.
        BlockCoords[] coords = BrushSize <= 1 ? new BlockCoords[] { origin } : PixelHelper.DrawCircleBlockCoords(origin, BrushSize * 2).ToArray();

        if (coords.Length == 0)
            return;

        if (!permissions.placeBlocks)
        {
            UIActivityLog.AddLog("You don't have permission to place blocks.", Color.red);
            return;
        }

        foreach (BlockCoords coord in coords)
            World.instance.Cmd_PlaceBlock(Username, b.name, coord);
    }

    [Client]
    void Client_LocalUpdatePosition()
    {
        Cmd_UpdatePosition(new Vector2(transform.position.x, transform.position.y));
    }
}
