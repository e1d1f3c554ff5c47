/*
 * Registers this game server with a remote server list over HTTP. AddUpdateServerEntry renders a
 * fresh PNG thumbnail when a World exists and the server is running, puts the stored image
 * base64-encoded into Extras, and posts the name, port, player counts and Extras.
 * RemoveServerEntry posts only the identifying fields. Both start a Post coroutine on this
 * component, using a form from NewForm that carries the shared key and this run's id.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class ServerInfo
{
    public string Name;
    public int Port;
    public int PlayerCount;
    public int PlayerCapacity;
    public string Extras;
}

public class ServerListCommunicator : MonoBehaviour
{
    [Header("Server Info")]
    public ServerInfo CurrentServerInfo = new ServerInfo();
    [Tooltip("Sky colour of the world thumbnail sent to the list server.")]
    public Color ThumbnailSkyColor = Color.cyan;

    /// <summary>
    /// Created once when the class is first used, so every add and remove from this run names the
    /// same entry, while a new process gets a new id.
    /// </summary>
    static readonly string serverUuid = Guid.NewGuid().ToString();

    /// <summary>
    /// Add or update this server's entry on the list server, with a fresh thumbnail of the world.
    /// </summary>
    public void AddUpdateServerEntry()
    {
        if (World.instance && Mirror.NetworkServer.active)
            File.WriteAllBytes(Constants.SERVER_THUMBNAIL_PATH, MinimapRenderer.GenerateThumbnail(Constants.SERVER_THUMBNAIL_SIZE, Constants.SERVER_THUMBNAIL_SIZE, ThumbnailSkyColor).EncodeToPNG());
        // When no world or server is running, an image already on disk is still sent; when there
        // is none, Extras is empty rather than null.
        CurrentServerInfo.Extras = File.Exists(Constants.SERVER_THUMBNAIL_PATH) ? Convert.ToBase64String(File.ReadAllBytes(Constants.SERVER_THUMBNAIL_PATH)) : "";

        WWWForm form = NewForm();
        form.AddField("serverName", CurrentServerInfo.Name);
        form.AddField("serverPort", CurrentServerInfo.Port);
        form.AddField("serverPlayers", CurrentServerInfo.PlayerCount);
        form.AddField("serverCapacity", CurrentServerInfo.PlayerCapacity);
        form.AddField("serverExtras", CurrentServerInfo.Extras);
        StartCoroutine(Post("/add", form));
    }

    /// <summary>
    /// Remove this server's entry from the list server.
    /// </summary>
    public void RemoveServerEntry()
    {
        StartCoroutine(Post("/remove", NewForm()));
    }

    WWWForm NewForm()
    {
        WWWForm form = new WWWForm();
        form.AddField("serverKey", Constants.SERVER_LIST_COMMKEY);
        form.AddField("serverUuid", serverUuid);
        return form;
    }

    IEnumerator Post(string path, WWWForm form)
    {
        using (UnityWebRequest www = UnityWebRequest.Post(Constants.SERVER_LIST_ADDRESS + path, form))
        {
            yield return www.SendWebRequest();

            if (www.responseCode != 200)
                Debug.LogError($"Failed to post {path} to the server list! The error returned was: {www.responseCode}\n{www.error}");
        }
    }
}
