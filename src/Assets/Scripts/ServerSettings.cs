using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Settings data for the server.
/// </summary>
[Serializable]
public class ServerSettingsData
{
    /// <summary>
    /// Name of the server in the list.
    /// </summary>
    public string serverName = "My CursorCraft server";
    /// <summary>
    /// Port that the game runs on.
    /// </summary>
    public ushort serverPort = 7778;
    /// <summary>
    /// Maximum amount of players allowed.
    /// </summary>
    public int playerLimit = 10;
    /// <summary>
    /// File path of the world to load.
    /// </summary>
    public string worldFileName = "world";

    /// <summary>
    /// Settings for terrain generation.
    /// </summary>
    [Serializable]
    public class TerrainGeneration
    {
        public bool generateTerrain = true;
        /// <summary>
        /// Width of the world in blocks.
        /// This value IS used during world generation, it's ignored when loading a world.
        /// </summary>
        public int worldWidth = 250;

        /// <summary>
        /// Height of the world in blocks.
        /// This value IS used during world generation, it's ignored when loading a world.
        /// </summary>
        public int worldHeight = 250;
    }

    /// <summary>
    /// Values used for terrains.
    /// </summary>
    public TerrainGeneration terrainGen = new TerrainGeneration();

    /// <summary>
    /// Save the world data automatically.
    /// </summary>
    public bool autoSave = true;

    /// <summary>
    /// The length in seconds between saves.
    /// This value is used only if <b>autoSave</b> is true.
    /// </summary>
    public int autoSaveInterval = 60;
}

/// <summary>
/// Detection singleton for server settings.
/// </summary>
public static class ServerSettings
{
    /// <summary>
    /// Path to the server settings file.
    /// </summary>
    static string SETTINGS_FILEPATH => Application.dataPath + @"/server_settings.json";

    /// <summary>
    /// Detected settings.
    /// </summary>
    public static ServerSettingsData settings { get; private set; }

    [RuntimeInitializeOnLoadMethod]
    static void Load()
    {
        // On WebGL nothing is loaded and settings stays null, so callers must check the platform
        // first.
        if (Application.platform == RuntimePlatform.WebGLPlayer) return;

        try
        {
            // The first run writes the defaults to disk so they can be edited, and uses them
            // immediately.
            if (!File.Exists(SETTINGS_FILEPATH))
            {
                // Generate a new config file
                settings = new ServerSettingsData();
                File.WriteAllText(SETTINGS_FILEPATH, JsonUtility.ToJson(settings));
            }
            else
            {
                // Read the config file
                settings = JsonUtility.FromJson<ServerSettingsData>(File.ReadAllText(SETTINGS_FILEPATH));
            }
        }
        catch (Exception e)
        {
            // If reading fails, settings stays null. If only the first write fails, the defaults
            // assigned just before stay in use.
            Debug.LogError("Failed to load server settings: " + e.Message);
        }
    }
}
