using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class ServerHistory
{
    static List<ServerHistoryItem> history = new List<ServerHistoryItem>();

    [RuntimeInitializeOnLoadMethod]
    static void Init()
    {
        history = JsonUtility.FromJson<ServerHistoryItem[]>(PlayerPrefs.GetString("ServerHistory", "{}")).ToList();
    }

    public static void Save()
    {
        PlayerPrefs.SetString("ServerHistory", JsonUtility.ToJson(history));
    }
}

struct ServerHistoryItem
{
    public string iconData;
    public Texture2D icon
    {
        get
        {
            Texture2D t = new Texture2D(64, 64);
            t.LoadRawTextureData(Encoding.ASCII.GetBytes(iconData));
            t.Apply();
            return t;
        }
    }
    public string address;

    public ServerHistoryItem(Texture2D tex, string addr)
    {
        iconData = Encoding.UTF8.GetString(tex.GetRawTextureData());
        address = addr;
    }
}
