/*
 * Block variant that tints its sprite renderer with BlockColor on start.
 */
using UnityEngine;

public class ColoredBlock : Block
{
    public Color BlockColor;

    void Start()
    {
        renderer.color = BlockColor;
    }
}
