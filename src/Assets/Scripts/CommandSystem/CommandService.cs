/*
 * Runs slash commands typed in chat on the server. At startup it uses reflection to collect each
 * static non-public method in the assembly that is marked with GameCommandAttribute.
 * ExecuteCommand splits the text on spaces, matches the first word against each command's names
 * with the prefix added, checks admin rights, and invokes the method with a CommandExecute holding
 * the text, player and connection. HelpCommand lists the same methods.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;

public struct CommandExecute
{
    public string command;
    public Player player;
    public Mirror.NetworkConnection connection;

    /// <summary>
    /// Splits on single spaces, so args[0] is the command word with its prefix, and two spaces in a
    /// row give an empty argument.
    /// </summary>
    public string[] args => command.Split(' ');

    public void SendMessageToPlayer(string msg) {
        ChatService.instance.Server_SendMessageToClient(connection, msg);
    }
}

public static class CommandService
{
    public const string CMD_PREFIX = "/";

    private static MethodInfo[] methods;

    [GameCommand(new string[] { "help", "h" }, false, "Shows a list of available commands")]
    static void HelpCommand(CommandExecute exec)
    {
        string str = "Commands:";
        for(int i = 0; i < methods.Length; i++)
        {
            GameCommandAttribute cmd = methods[i].GetCustomAttribute<GameCommandAttribute>();
            // Admin commands are hidden from non-admins.
            if (cmd.admin && !exec.player.permissions.administrator) continue;
            str += "\n" + (cmd.admin ? "(ADMIN) " : "") + $"{CMD_PREFIX}{string.Join(", ", cmd.names)} - {cmd.help}";
        }

        ChatService.instance.Server_SendMessageToClient(exec.connection, str);
    }

    [RuntimeInitializeOnLoadMethod]
    static void Init()
    {
        methods = Assembly.GetExecutingAssembly().GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.NonPublic)).Where(m => m.GetCustomAttributes(typeof(GameCommandAttribute), false).Length > 0).ToArray();
    }

    /// <summary>
    /// Execute a commmand
    /// </summary>
    /// <returns>True if the command was valid and found. If command was not found, returns false</returns>
    public static bool ExecuteCommand(Player player, string command)
    {
        // Collects the methods again if the startup scan found none.
        if (methods.Length == 0) Init();

        CommandExecute exec = new CommandExecute { player = player, connection = player.connectionToClient, command = command };

        // Echoes the typed command back to its sender before running it.
        ChatService.instance.Server_SendMessageToClient(player.connectionToClient, exec.command);

        for (int i = 0; i < methods.Length; i++)
        {
            GameCommandAttribute cmd = methods[i].GetCustomAttribute<GameCommandAttribute>();
            for (int j = 0; j < cmd.names.Length; j++)
            {
                // The match is exact and case-sensitive: "/help" matches, but "/Help" does not.
                if (cmd != null && (CMD_PREFIX + cmd.names[j]).Equals(exec.args[0]))
                {
                    // Only the first parameter's type is checked. A wrong type ends the search
                    // with false, so the caller reports the command as not found.
                    if (methods[i].GetParameters()[0].ParameterType != typeof(CommandExecute))
                    {
                        Debug.LogError("Command " + methods[i].Name + " has invalid parameters.");
                        return false;
                    }

                    if (cmd.admin && !player.permissions.administrator)
                    {
                        ChatService.instance.Server_SendMessageToClient(player.connectionToClient, "<color=#FF0000>This command requires admin priviledges</color>");
                        // Returns true so the caller does not also report the command as unknown.
                        return true;
                    }

                    methods[i].Invoke(null, new object[] { exec });
                    return true;
                }
            }
        }

        return false;
    }
}
