using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// A class that contains if a player can do something.
/// </summary>
[Serializable]
public class PlayerPermissions
{
    /// <summary>
    /// Booleans defining what a player can do.
    /// </summary>
    public bool
        placeBlocks = true,
        breakBlocks = true,
        breakOthersBlocks = true,
        sendChatMessage = true,
        administrator = false;
}

/// <summary>
/// Default permission settings for any normal players and player specific permission settings.
/// </summary>
[Serializable]
public class PermissionSettings
{
    /// <summary>
    /// The default permission settings.
    /// </summary>
    public PlayerPermissions defaultPermissions;
    /// <summary>
    /// Player specific permissions for players with different names that override the defaults.
    /// </summary>
    public List<PlayerSpecificPermissions> playerSpecificPermissions;
}

/// <summary>
/// A class containing permissions for a player.
/// </summary>
[Serializable]
public class PlayerSpecificPermissions
{
    /// <summary>
    /// The player's name.
    /// </summary>
    public string playerName;
    /// <summary>
    /// The permissions of the player.
    /// </summary>
    public PlayerPermissions permissions;
}

public static class PermissionManager
{
    /// <summary>
    /// The permission settings.
    /// </summary>
    public static PermissionSettings settings;

    /// <summary>
    /// The file sits in the application's data folder and holds the whole PermissionSettings as
    /// JSON.
    /// </summary>
    static string PERMS_FILEPATH => Application.dataPath + "/player_permissions.json";

    /// <summary>
    /// Loads the permission settings
    /// </summary>
    /// <returns>Wheather or not the loading process succeeded</returns>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static bool LoadPermissions()
    {
        // On WebGL no file is read and settings stays unset, so lookups fall back to fresh
        // defaults.
        if (Application.platform == RuntimePlatform.WebGLPlayer)
            return false;
        try
        {
            // First run writes a default file so it can be edited. A failed save is only logged,
            // and loading still reports success.
            if (!File.Exists(PERMS_FILEPATH))
            {
                settings = new PermissionSettings()
                {
                    defaultPermissions = new PlayerPermissions(),
                    playerSpecificPermissions = new List<PlayerSpecificPermissions>(),
                };

                SavePermissions();
            }
            else
            {
                // The whole file is reread each time, replacing the previous settings object.
                settings = JsonUtility.FromJson<PermissionSettings>(File.ReadAllText(PERMS_FILEPATH));
            }
        }
        catch (Exception e)
        {
            // On failure the previous settings value is kept untouched.
            Debug.LogError("Failed to load permissions: " + e.Message);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Saves the settings of the player permissions
    /// </summary>
    /// <returns>Wheather or not the save process succeeded</returns>
    public static bool SavePermissions()
    {
        try
        {
            // Overwrites the whole file with the current settings.
            File.WriteAllText(PERMS_FILEPATH, JsonUtility.ToJson(settings));
            return true;
        }
        catch (Exception e)
        {
            Debug.LogError("Failed to save permissions: " + e.Message);
            return false;
        }
    }

    /// <summary>
    /// Gets the permissions of a player from their display name.
    /// </summary>
    /// <param name="playerName">Display name of the player</param>
    /// <returns>The permissions of the player with the ame display name.
    /// If the player is not defined in the permission settings, it return the default permissions.</returns>
    public static PlayerPermissions GetPlayerPermissions(string playerName)
    {
        // Reloads from disk on every lookup so edits apply without a restart. A failed load
        // returns fresh defaults, where everything but administrator is allowed, not the file's
        // defaults.
        if (!LoadPermissions())
            return new PlayerPermissions();
        
        foreach (PlayerSpecificPermissions s in settings.playerSpecificPermissions)
        {
            // Names must match exactly, case included; with duplicate entries the first one wins.
            if (s.playerName == playerName)
            {
                // This is the object held in settings, and the next lookup replaces it with a
                // freshly loaded one.
                return s.permissions;
            }
        }
        return settings.defaultPermissions;
    }
}
