/*
 * Builds the block map for a new world. Each column gets a Perlin-noise height between MinHeight
 * and MaxHeight and is filled with the bottom block. A second pass then marks the highest block of
 * each column as grass and the next few blocks below it as dirt.
 */
using UnityEngine;

public class TerrainGenerator : MonoBehaviour
{
    [Header("Parameters")]
    public int MaxHeight = 30;
    public int MinHeight = 20;
    public int topLayerThicknessMin = 4;
    public int topLayerThicknessMax = 6;
    public string grassLayerBlock = "grass";
    public string dirtLayerBlock = "dirt";
    public string bottomLayerBlock = "stone";

    public float SeedRange(float seed, float min, float max)
    {
        return min + (max - min) * Mathf.PerlinNoise(seed, seed);
    }

    public float SeedRange(float seed, int min, int max)
    {
        return min + (max - min) * Mathf.PerlinNoise(seed, seed);
    }

    public BlockDict Generate(int worldWidth, int seed)
    {
        print("Generating terrain...");

        BlockDict terrain = new BlockDict();
        // Layout blocks in "bottomLayerBlock"
        for (int y = 0; y <= MaxHeight; y++)
        {
            for (int x = -worldWidth / 2; x <= worldWidth / 2; x++)
            {
                // The seed is scaled down by ten to the power of half its digit count. For
                // example, 12345 has 5 digits, 5/2 is 2, so it becomes 123.45. The x term spans
                // about -0.75 to 0.75 across the world.
                float mod = x * 1.5f / worldWidth + seed / Mathf.Pow(10, Mathf.Abs(seed).ToString().Length / 2);
                int height = (int)(MinHeight + Mathf.PerlinNoise(mod, mod) * (MaxHeight - MinHeight));
                print($"GEN DATA: {seed} -> ({x}, {y}) -> {mod} -> {Mathf.PerlinNoise(mod, mod)} -> {height}");

                // Each column ends up solid from y 0 up to height minus one.
                if (height > y)
                    terrain.Add(new BlockCoords(x, y), bottomLayerBlock);
            }
        }

        print("Placing top layer blocks...");

        // Top layer, ie. dirt and grass
        for (int x = -worldWidth / 2; x <= worldWidth / 2; x++)
        {
            int topLayerStart = -1;
            // Truncation keeps the thickness at 4 below noise 0.5 and at 5 above it with the
            // default range of 4 to 6. A column gets one grass block and thickness minus one dirt
            // blocks: with the top at 25 and thickness 4, grass is at 25 and dirt at 24 to 22.
            int topLayerThickness = (int)SeedRange((seed + x) / 10f, topLayerThicknessMin, topLayerThicknessMax);

            for (int y = MaxHeight; y > 0; y--)
            {
                BlockCoords blockCoords = new BlockCoords(x, y);
                if (topLayerStart == -1)
                {
                    if (terrain.ContainsKey(blockCoords))
                    {
                        topLayerStart = y;
                        terrain[blockCoords] = grassLayerBlock;
                    }
                    continue;
                }

                if (y <= topLayerStart - topLayerThickness)
                {
                    break;
                }

                terrain[blockCoords] = dirtLayerBlock;
            }
        }

        print("Generation complete.");

        return terrain;
    }
}
