/*
 * Renders one server browser row. Init stores the details, strips the mapped-address prefix from
 * the ip, decodes the extras field into a thumbnail and fills in the texts. JoinServer hands the
 * ip and port to CCNetworkManager.
 */
using Mirror;
using UnityEngine;
using UnityEngine.UI;

public class ServerListItem : MonoBehaviour
{
    ServerDetails details;

    
    [Multiline]
    public string TextFormat = "<size=16>{0}</size>\n<color=#969696>{1}:{2}</color>";
    public string PlayerCountFormat = "{0}/{1}";

    [Header("UI")]
    public Texture2D DefaultThumbnail;
    public RawImage Thumbnail;
    public Text ServerText;
    public Text PlayerCount;

    public void Init(ServerDetails details)
    {
        this.details = details;
        // ServerDetails is a class, so this also changes the cached entry that later ip searches
        // in ServerBrowser read.
        details.ip = details.ip.Replace("::ffff:", "");

        Texture2D tex = new Texture2D(Constants.SERVER_THUMBNAIL_SIZE, Constants.SERVER_THUMBNAIL_SIZE);
        Graphics.ConvertTexture(DefaultThumbnail, tex);
        tex.Resize(Constants.SERVER_THUMBNAIL_SIZE, Constants.SERVER_THUMBNAIL_SIZE);
        try
        {
            // Extras must be base64 of an encoded image, which LoadImage decodes and resizes the
            // texture to. Bad data is caught and logged, and Thumbnail is then left as it was.
            byte[] encodedImage = System.Convert.FromBase64String(details.extras);
            tex.LoadImage(encodedImage);
            tex.Apply();
            Thumbnail.texture = tex;
        }
        catch
        {
            Debug.Log("Failed to load thumbnail");
        }

        // TextFormat slots: {0} name, {1} ip, {2} port.
        ServerText.text = string.Format(TextFormat, details.name, details.ip, details.port);
        PlayerCount.text = string.Format(PlayerCountFormat, details.players, details.capacity);
    }

    public void JoinServer()
    {
        CCNetworkManager.JoinServer(details.ip, details.port);
    }
}
