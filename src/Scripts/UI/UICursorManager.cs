/*
 * Shows a cursor object for each player whose username is in a networked list. The server side
 * adds names, and clients ask to remove them by command. Every client turns list adds and removals
 * into cloned cursors mapped by Player.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Mirror;

public class UICursorManager : NetworkBehaviour
{
    public PlayerCursor CursorTemplate;
    public readonly SyncList<string> players = new SyncList<string>();

    Dictionary<Player, PlayerCursor> cursors = new Dictionary<Player, PlayerCursor>();

    public static UICursorManager instance;
    private void Awake()
    {
        instance = this;
    }

    public override void OnStartClient()
    {
        CursorTemplate.gameObject.SetActive(false);
        print(NetworkClient.connection.address);
        players.Callback += OnPlayerListUpdate;
        for (int i = 0; i < players.Count; i++)
        {
            // Replays names already in the list with operation value 0 and an empty old item, so
            // cursors exist for players listed before the callback was attached.
            OnPlayerListUpdate(0, i, "", players[i]);
        }
    }

    void OnPlayerListUpdate(SyncList<string>.Operation op, int index, string oldItem, string newItem)
    {
        if (op == SyncList<string>.Operation.OP_ADD) Client_AddPlayer(newItem);
        else if (op == SyncList<string>.Operation.OP_REMOVEAT) Client_RemovePlayer(oldItem);
    }

    public void AddPlayer(Player p)
    {
        players.Add(p.Username);
    }

    [Command]
    public void Cmd_RemovePlayer(string name)
    {
        players.Remove(name);
    }

    [Client]
    void Client_AddPlayer(string p)
    {
        Player targetPlayer = Player.Find(p);
        PlayerCursor cursor = Instantiate(CursorTemplate.gameObject, transform).GetComponent<PlayerCursor>();
        cursor.gameObject.SetActive(true);
        cursor.Init(targetPlayer);
        // Dictionary.Add throws if this Player already has a cursor.
        cursors.Add(targetPlayer, cursor);
    }

    [Client]
    void Client_RemovePlayer(string p)
    {
        Player targetPlayer = Player.Find(p);
        // Names that no longer resolve to a Player, or that have no cursor, are ignored.
        if (targetPlayer != null && cursors.ContainsKey(targetPlayer))
        {
            Destroy(cursors[targetPlayer].gameObject);
            cursors.Remove(targetPlayer);
        }
    }
}
