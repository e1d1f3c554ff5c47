/*
 * Lists the points of a filled disc row by row. For each row y below size/2, it adds every whole x
 * between the two edges of a circle of radius size/4 centred at (size/4, size/4). The row value
 * goes in the first coordinate.
 */
using System.Collections.Generic;
using UnityEngine;
public class PixelHelper
{

    public static Vector2[] DrawCircle(int size, int radius)
    {
        List<Vector2> pixels = new List<Vector2>();

        size -= radius;
        for (int y = 0; y < size / 2; y++)
        {
            for (int x = (int)(-size / 4d * Mathf.Sqrt(1 - Mathf.Pow(4f * y / size - 1, 2)) + size / 4f); x <= (int)(size / 4f * Mathf.Sqrt(1 - Mathf.Pow(4f * y / size - 1, 2)) + size / 4f); x++)
            {
                pixels.Add(new Vector2(y + radius / 4, x + radius / 4));
            }
        }

        return pixels.ToArray();
    }

    public static BlockCoordArray DrawCircleBlockCoords(BlockCoords center, int size)
    {
        List<BlockCoords> pixels = new List<BlockCoords>();
        for (int y = 0; y < size / 2; y++)
        {
            for (int x = (int)(-size / 4f * Mathf.Sqrt(1 - Mathf.Pow(4f * y / size - 1, 2)) + size / 4f); x <= (int)(size / 4f * Mathf.Sqrt(1 - Mathf.Pow(4f * y / size - 1, 2)) + size / 4f); x++)
            {
                // Shifting by size/4 centres the disc on center. With size 8, row 2 spans x 0 to
                // 4, which becomes offsets -2 to 2.
                pixels.Add(new BlockCoords(y - (size / 4) + center.x, x - (size / 4) + center.y));
            }
        }
        return new BlockCoordArray(pixels.ToArray());
    }
}
