/*
 * Serializable save format for a world, with helpers to load it from JSON, create it and save it.
 * A single static path, shared by all instances, is set by LoadFromFile or Create and used by
 * every later Save.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

[System.Serializable]
public struct WorldData
{
    [System.Serializable]
    public struct PlayerData
    {
        public string name;
        public int statPlacedBlocks;
    }

    /// <summary>
    /// Static, so JsonUtility leaves it out of the saved JSON.
    /// </summary>
    static string filePath;
    public int terrainSeed, width, height;
    public PlayerData[] players;
    public BlockData[] blocks;

    public KeyValuePair<BlockCoords, BlockData>[] BlockDataToDictKVP()
    {
        List<KeyValuePair<BlockCoords, BlockData>> result = new List<KeyValuePair<BlockCoords, BlockData>>();
        foreach (var block in blocks)
        {
            // Blocks with equal coords stay as separate pairs here.
            result.Add(new KeyValuePair<BlockCoords, BlockData>(block.coords, block));
        }

        return result.ToArray();
    }

    public static WorldData LoadFromFile(string path)
    {
        filePath = path;
        return JsonUtility.FromJson<WorldData>(File.ReadAllText(path));
    }

    public static WorldData Create(string savePath, TerrainGenerator terrainGen, int width, int height, int seed)
    {
        // When the server setting turns generation off, the world starts with no blocks.
        BlockDict terrain = ServerSettings.settings.terrainGen.generateTerrain ? terrainGen.Generate(width, seed) : new BlockDict();

        List<BlockData> blocks = new List<BlockData>();
        foreach (var block in terrain)
        {
            blocks.Add(new BlockData(block.Value, block.Key));
        }

        WorldData data = new WorldData
        {
            terrainSeed = seed,
            width = width,
            height = height,
            blocks = blocks.ToArray()
        };
        filePath = savePath;
        data.Save();

        return data;
    }

    public bool Save()
    {
        // Returns false without writing when neither LoadFromFile nor Create has set a path.
        if (string.IsNullOrEmpty(filePath))
        {
            return false;
        }

        File.WriteAllText(filePath, JsonUtility.ToJson(this));
        return true;
    }
}
