/*
 * Draws a screen-space cursor that follows a Player's world position and mirrors its name and
 * color. Nothing happens until Init is called. Once the player object is gone, it asks
 * UICursorManager to remove the entry by the cached name and stops updating.
 */
using Mirror;
using UnityEngine;
using UnityEngine.UI;

public class PlayerCursor : MonoBehaviour
{
    bool init;
    Player player;
    string pName;
    
    public Image CursorSprite;
    public Text UsernameText;

    public void Init(Player p)
    {
        player = p;
        // Cached because the name can no longer be read after the player is destroyed.
        pName = p.Username;
        init = true;
    }
    
    private void Update()
    {
        if (init)
        {
            if (player == null)
            {
                UICursorManager.instance.Cmd_RemovePlayer(pName);
                init = false;
                return;
            }

            UpdatePosition(player.transform.position);
            UpdateVisual(player.isLocalPlayer ? "" : player.Username, player.PlayerColor);
        }
    }

    public void UpdatePosition(Vector3 worldPoint)
    {
        Vector3 pos = Camera.main.WorldToScreenPoint(worldPoint);
        // Depth from the projection is dropped to 0.
        transform.position = new Vector3(pos.x, pos.y, 0);
    }
    public void UpdateVisual(string username, Color color)
    {
        UsernameText.text = username;
        UsernameText.color = color;
        CursorSprite.color = color;
    }
}
