/*
 * Serializable record of one placed block, holding its name, the player who placed it and its grid
 * position. BlockDataArray is a list that finds these records by coordinates with a linear scan.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class BlockDataArray : List<BlockData>
{
    public BlockData this[int x, int y] {
        get { return GetDataFromCoord(x, y); }
    }

    public BlockData GetDataFromCoord(int x, int y) {
        foreach (BlockData data in this) {
            if (data.coords.x == x && data.coords.y == y) return data;
        }
        // The first match wins, and the result is null when no record sits at those coordinates.
        return null;
    }

    public int GetDataIndexFromCoord(int x, int y) {
        int i = 0;
        foreach (BlockData data in this) {
            if (data.coords.x == x && data.coords.y == y) return i;
            i++;
        }
        // Returns -1 when no record matches.
        return -1;
    }
}

[Serializable]
public class BlockData {
    public string blockName;
    [HideInInspector] public string placedBy;

    [HideInInspector] public BlockCoords coords;

    public BlockData() {}

    public BlockData(string name, BlockCoords pos)
    {
        blockName = name;
        coords = pos;
    }
}
