/*
 * Keeps previously joined servers in PlayerPrefs under "ServerHistory" as JSON, loaded once at
 * startup; Save writes the whole list back. Each item holds an address and its icon as base64 raw
 * texture bytes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ServerHistory
{
    static List<ServerHistoryItem> history = new List<ServerHistoryItem>();

    [RuntimeInitializeOnLoadMethod]
    static void Init()
    {
        // "{}" is parsed when the key has never been saved.
        history = JsonUtility.FromJson<ServerHistoryList>(PlayerPrefs.GetString("ServerHistory", "{}")).items;
    }

    public static void Save()
    {
        PlayerPrefs.SetString("ServerHistory", JsonUtility.ToJson(new ServerHistoryList { items = history }));
    }
}

[Serializable]
class ServerHistoryList
{
    public List<ServerHistoryItem> items = new List<ServerHistoryItem>();
}

[Serializable]
struct ServerHistoryItem
{
    public string iconData;
    public Texture2D icon
    {
        get
        {
            // Each access builds a new texture; raw data only loads if its size and format match
            // this square texture.
            Texture2D t = new Texture2D(Constants.SERVER_THUMBNAIL_SIZE, Constants.SERVER_THUMBNAIL_SIZE);
            t.LoadRawTextureData(Convert.FromBase64String(iconData));
            t.Apply();
            return t;
        }
    }
    public string address;

    public ServerHistoryItem(Texture2D tex, string addr)
    {
        // Stores raw pixel bytes, not an encoded image.
        iconData = Convert.ToBase64String(tex.GetRawTextureData());
        address = addr;
    }
}
