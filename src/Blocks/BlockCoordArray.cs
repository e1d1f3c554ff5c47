using System.Collections.Generic;
using System;

[Serializable]
public class BlockDict : Dictionary<BlockCoords, string> { }

[Serializable] 
public struct BlockCoords
{
    public int x;
    public int y;

    public BlockCoords(int X, int Y)
    {
        x = X;
        y = Y;
    }

    public BlockCoords(UnityEngine.Vector2 vector)
    {
        // The casts truncate toward zero, so (2.7, -1.5) becomes (2, -1).
        x = (int)vector.x;
        y = (int)vector.y;
    }

    public UnityEngine.Vector2 ToVector() {
        return new UnityEngine.Vector2(x, y);
    }
}

/// <summary>
/// List of grid coordinates, searched by x and y with a linear scan.
/// </summary>
[Serializable]
public class BlockCoordArray : List<BlockCoords>
{
    public BlockCoordArray(BlockCoords[] array) {
        AddRange(array);
    }

    public BlockCoords this[int x, int y]
    {
        get { return GetCoord(x, y); }
        set
        {
            // Setting an existing coordinate rewrites the same value, and a new one is appended,
            // so the setter adds no duplicates.
            if (Contains(new BlockCoords(x,y)))
            {
                this[GetCoordIndex(x, y)] = new BlockCoords(x, y);
            }
            else
            {
                Add(new BlockCoords(x, y));
            }
        }
    }

    public BlockCoords GetCoord(int x, int y) {
        foreach (BlockCoords coord in this) {
            if (coord.x == x && coord.y == y) return coord;
        }
        // When absent, returns (0, 0), the same as a stored origin, so use GetCoordIndex to tell
        // the two apart.
        return new BlockCoords(0, 0);
    }

    public int GetCoordIndex(int x, int y) {
        int i = 0;
        foreach (BlockCoords coord in this) {
            if (coord.x == x && coord.y == y) return i;
            i++;
        }
        return -1;
    }
}
