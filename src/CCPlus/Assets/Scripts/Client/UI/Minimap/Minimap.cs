/*
 * Draws the camera outline and one coloured icon per Player on the minimap, and moves the camera
 * to a clicked point. While a client is active, world positions are scaled into UI space each
 * frame. When the icon count differs from the number of Player objects, entries for destroyed
 * players are removed and icons for new players are cloned from a template.
 */
using UnityEngine;
using Mirror;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.UI;

public class Minimap : MonoBehaviour
{

    Dictionary<Player, Image> PlayerIcons = new Dictionary<Player, Image>();

    public RectTransform CameraOutline;

    public Image MinimapPlayerTemplate;

    #region Properties

    RectTransform rectTransform
        => GetComponent<RectTransform>();

    /// <summary>
    /// UI units per block: a 200-wide rect over a 400-wide world gives 0.5.
    /// </summary>
    float scaleFactor
        => rectTransform.rect.width / World.instance.worldWidth;

    int playerCount
        => FindObjectsOfType<Player>().Length;

    #endregion

    private Vector2 worldToUI(Vector3 pos) =>
        new Vector2(pos.x - World.instance.worldWidth / 2, pos.y - World.instance.worldHeight) * scaleFactor;

    private Vector2 UIToWorld(Vector3 pos) =>
        new Vector2(pos.x + rectTransform.rect.width / 2, pos.y + rectTransform.rect.height) / scaleFactor;

    private void Update()
    {
        if (NetworkClient.active)
        {
            CameraOutline.localPosition = worldToUI(CameraController.instance.transform.position);
            CameraOutline.sizeDelta = new Vector2(CameraController.instance.cameraWidth * scaleFactor, CameraController.instance.cameraHeight * scaleFactor);

            UpdateIcons();
        }
    }

    public void SetCameraToCursor()
    {
        CameraController.instance.SetPosition(UIToWorld(rectTransform.InverseTransformPoint(Input.mousePosition)));
    }

    void UpdateIcons()
    {
        // Reallocation is triggered only by a count mismatch, so icons are not rebuilt every
        // frame.
        if (PlayerIcons.Count != playerCount) AllocatePlayerIcons();

        foreach (KeyValuePair<Player, Image> icon in PlayerIcons)
        {
            icon.Value.color = icon.Key.PlayerColor;
            icon.Value.transform.localPosition = worldToUI(icon.Key.transform.position);
        }
    }

    void DestroyExcessIcons()
    {
        // Destroyed players compare equal to null under Unity's object comparison, and their icon
        // objects are destroyed along with the entry.
        for (int i = 0; i < PlayerIcons.Keys.Count; i++)
        {
            Player key = PlayerIcons.Keys.ToArray()[i];
            if (key == null)
            {
                Destroy(PlayerIcons[key].gameObject);
                PlayerIcons.Remove(key);
            }
        }
    }
    void AllocatePlayerIcons()
    {
        DestroyExcessIcons();

        foreach (Player p in FindObjectsOfType<Player>())
        {
            if (!PlayerIcons.ContainsKey(p))
            {
                Image icon = Instantiate(MinimapPlayerTemplate, transform);
                // Clones copy the template's active state, so each one is activated explicitly.
                icon.gameObject.SetActive(true);
                PlayerIcons.Add(p, icon);
            }
        }

    }

}
