/*
 * Paints the minimap texture from the client's block map and builds world thumbnails. Once the
 * world has loaded on the client, Awake sizes the RawImage to the world's aspect ratio, creates a
 * matching texture and repaints it every updateDelay seconds. GenerateThumbnail reads client or
 * server block data, depending on whether a client is active.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MinimapRenderer : MonoBehaviour
{
    public RawImage MinimapUI;
    private float updateDelay = 2;

    public Color SkyColor = Color.cyan;

    public static Texture2D texture { get; private set; }

    private void Awake()
    {
        UnityAction onLoad = () =>
        {
            // Height is kept and width becomes height times aspect: a 100-high image of a 400 by
            // 100 world becomes 400 wide.
            MinimapUI.rectTransform.sizeDelta = new Vector2(MinimapUI.rectTransform.sizeDelta.y * aspect, MinimapUI.rectTransform.sizeDelta.y);
            texture = new Texture2D((int)MinimapUI.rectTransform.rect.width, (int)MinimapUI.rectTransform.rect.height);
            InvokeRepeating("UpdateMinimap", 0, updateDelay);
        };
        // Setup runs at once if the world is already loaded. The listener is still added, so a
        // later load event repeats it.
        if (World.instance && World.instance.clientLoaded)
        {
            onLoad();
        }
        World.OnClientLoad.AddListener(onLoad);
    }

    float aspect
        => (float)World.instance.worldWidth / World.instance.worldHeight;

    public void UpdateMinimap()
    {
        // Block x starts at minus half the world width, so it is shifted by half the width before
        // scaling. With a 400-wide texture and a 200-wide world, block (-100, 10) lands on pixel
        // (0, 20).
        float amount = (float)texture.width / World.instance.worldWidth;

        Color[] colors = texture.GetPixels();
        for (int i = 0; i < colors.Length; i++)
            colors[i] = SkyColor;
        texture.SetPixels(colors);

        foreach (var block in World.instance.clientBlocks)
            texture.SetPixel(
                System.Convert.ToInt32(System.Math.Round((block.Key.x + (World.instance.worldWidth / 2)) * amount)),
                System.Convert.ToInt32(System.Math.Round(block.Key.y * amount)),
                block.Value.minimapColor);

        texture.Apply(false);
        MinimapUI.texture = texture;
    }

    public static Texture2D GenerateThumbnail(int width, int height, Color skyColor)
        => GenerateThumbnail(new Texture2D(width, height), width, height, skyColor);
    public static Texture2D GenerateThumbnail(Texture2D texture, int width, int height, Color skyColor)
    {
        texture.Resize(width, height);
        float xPercent = (float)World.instance.worldWidth / texture.width;
        float yPercent = (float)World.instance.worldHeight / texture.height;

        for (int y = 0; y < texture.height; y++)
        {
            for (int x = 0; x < texture.width; x++)
            {
                BlockCoords b = new BlockCoords((int)(x * xPercent) - World.instance.worldWidth / 2, (int)(y * yPercent));
                BlockData bData = Mirror.NetworkClient.active ? World.instance.Client_GetBlockData(b) : World.instance.Server_GetBlock(b);
                texture.SetPixel(x, y, bData != null ? Block.Load(bData.blockName).minimapColor : skyColor);
            }
        }

        texture.Apply(false);
        return texture;
    }
}
