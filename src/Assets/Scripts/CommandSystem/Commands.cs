/*
 * Holds the chat commands that CommandService picks up: a private whisper, an admin kick, and an
 * admin command that sets one boolean permission on a player and stores it in the per-player
 * permission list. Each reads its arguments from the space-split command and replies to the caller
 * in chat when the player, permission or value is missing.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;

public class Commands
{
    [GameCommandAttribute(new string[] { "whisper", "w" }, false, "Sends a private message to a player (/whisper <player>)")]
    static void WhisperCommand(CommandExecute exec)
    {
        Player target = exec.args.Length > 1 ? Player.Find(exec.args[1]) : null;
        if (target != null)
        {
            // Rejoins the words after the name with single spaces, so "/w bob hi there" sends "hi
            // there". With only a name, the range is empty and the blank-message reply is sent
            // instead.
            string msgToSend = string.Join(' ', exec.args.ToList().GetRange(2, exec.args.Length - 2).ToArray());
            if (!string.IsNullOrEmpty(msgToSend))
                ChatService.instance.Server_SendMessageToClient(target.connectionToClient, $"<i>{exec.player.Username} whispers: {ChatService.NoParse(msgToSend)}</i>");
            else ChatService.instance.Server_SendMessageToClient(exec.connection, "Message cannot be blank");
        } else ChatService.instance.Server_SendMessageToClient(exec.connection, "Player not found");
    }
    [GameCommandAttribute(new string[] { "kick" }, true, "Kick another player. (/kick <player>)")]
    static void KickCommand(CommandExecute exec)
    {
        // The player is looked up by the second word, and the reply echoes that word as typed.
        Player target = exec.args.Length > 1 ? Player.Find(exec.args[1]) : null;
        if (target != null) {
            target.connectionToClient.Disconnect();
            ChatService.instance.Server_SendMessageToClient(exec.connection, $"Player {exec.args[1]} has been kicked");
        } else ChatService.instance.Server_SendMessageToClient(exec.connection, "Player not found");
    }
    [GameCommandAttribute(new string[] { "permission", "perm" }, true, "Change a players permissions. (/perm <player> <perm> <value>)")]
    static void PermissionCommand(CommandExecute exec)
    {
        Debug.Log(string.Join(", ", exec.args));
        Player target = exec.args.Length > 1 ? Player.Find(exec.args[1]) : null;
        if (target == null)
        {
            exec.SendMessageToPlayer("Player not found");
            return;
        }
        Debug.Log(target.permissions.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Length);
        string perm = exec.args.Length > 2 ? exec.args[2] : null;
        if (perm == null)
        {
            exec.SendMessageToPlayer("Invalid permission");
            return;
        }
        Debug.Log(target.permissions.GetType().GetField(perm).GetValue(target.permissions));
        string val = exec.args.Length > 3 ? exec.args[3].ToLower() : null;
        // Accepts only true or false, in any letter case, and a missing value is rejected as well.
        if (val != bool.FalseString.ToLower() && val != bool.TrueString.ToLower())
        {
            exec.SendMessageToPlayer("Invalid value");
            return;
        }
        // The JSON round trip gives the target its own permissions object before a field is
        // changed.
        target.permissions = JsonUtility.FromJson<PlayerPermissions>(JsonUtility.ToJson(target.permissions));
        // Sets the public field named by the second argument, using reflection.
        target.permissions.GetType().GetField(perm).SetValue(target.permissions, bool.Parse(val));
        // Entries are matched by username. A missing entry is added, an existing one has its
        // permissions replaced, and then the whole list is saved.
        PlayerSpecificPermissions playerPerms = PermissionManager.settings.playerSpecificPermissions.Where(x => x.playerName == target.Username).FirstOrDefault();
        if (playerPerms == null) {
            PermissionManager.settings.playerSpecificPermissions.Add(new PlayerSpecificPermissions(){
                playerName = target.Username,
                permissions = target.permissions
            });
        } else {
            int index = PermissionManager.settings.playerSpecificPermissions.IndexOf(playerPerms);
            PermissionManager.settings.playerSpecificPermissions[index].permissions = target.permissions;
        }
        PermissionManager.SavePermissions();
        exec.SendMessageToPlayer($"Set permission \"{perm}\" to \"{val.ToLower()}\" for \"{target.Username}\"");
    }
}
