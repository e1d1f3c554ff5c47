/*
 * Posts a form holding the communication key to the master server, parses the JSON reply into
 * ServerListResponse and caches its entries. It then rebuilds the list rows from a hidden
 * template, filtered by the search text. Init starts one refresh now and an optional repeating
 * one, and isBusy drops refreshes while a request is in flight. Search edits rebuild the rows from
 * the cached entries without a new request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Assertions;
using TMPro;

/// <summary>
/// Field names must match the JSON keys for JsonUtility to fill them.
/// </summary>
[Serializable]
public class ServerListResponse
{
    public int count;
    public List<ServerDetails> servers;
}

[Serializable]
public class ServerDetails
{
    public string ip;
    public string name;
    public int port;
    public int players;
    public int capacity;
    public string extras;
}

public class ServerBrowser : MonoBehaviour
{
    [Header("API")]
    string masterServerUrl = Constants.SERVER_LIST_POST_ADDRESS;
    string communicationKey = Constants.SERVER_LIST_COMMKEY;
    public int refreshInterval = 30;

    [Header("UI")]
    public TMP_InputField SearchField;
    public TMP_Text mainStatusText;
    public TMP_Text popupStatusText;

    public ServerListItem serverItemTemplate;
    public Transform ServerItemHolder;

    List<ServerListItem> serverItems = new List<ServerListItem>();
    List<ServerDetails> serverListEntries = new List<ServerDetails>();

    bool isBusy = false;
    WWWForm unityRequestForm;
    bool init;

    private void Awake()
    {
        // Built once and reused for every refresh request.
        unityRequestForm = new WWWForm();
        unityRequestForm.AddField("serverKey", communicationKey);

        SearchField.onValueChanged.AddListener((value) =>
        {
            UpdateListUI(value);
        });

        // With an empty key the component is disabled and returns before the status text and
        // template are set up.
        if (string.IsNullOrEmpty(communicationKey))
        {
            Debug.LogError("The communication Key cannot be null or empty!");
            enabled = false;
            return;
        }
        if (mainStatusText != null)
            mainStatusText.text = "Initializing";

        // Hidden so that only instantiated copies appear in the list.
        serverItemTemplate.gameObject.SetActive(false);
    }

    /// <summary>
    /// Initialize the browser to start working on updating the server list.
    /// </summary>
    public void Init()
    {
        // Guarded so repeated calls do not stack repeats. The first repeat is delayed by
        // realtimeSinceStartup plus the interval: called at 12 s with an interval of 30, the first
        // repeat comes 42 s later, then every 30 s.
        if (!init)
        {
            // Update the list right now.
            RefreshList();

            // Periodically update the list.
            if (this.refreshInterval > 0)
                InvokeRepeating("RefreshList", Time.realtimeSinceStartup + refreshInterval, refreshInterval);
            init = true;
        }
    }
    /// <summary>
    /// Refresh the server list right now.
    /// </summary>
    public void RefreshList()
    {
        // Refresh calls made while a request is running are dropped, not queued.
        if (isBusy)
            return;

        // The coroutine runs synchronously up to its first yield, so isBusy is already true when
        // this returns.
        StartCoroutine(RefreshServerList());
    }

    IEnumerator RefreshServerList()
    {
        if (popupStatusText != null)
            popupStatusText.text = "Hold on...";

        print("Refreshing the server list...");
        // The using block disposes the request once the coroutine finishes.
        using (UnityWebRequest www = UnityWebRequest.Post(masterServerUrl, unityRequestForm))
        {
            isBusy = true;
            print("Working...");
            yield return www.SendWebRequest();

            // Only HTTP 200 is parsed; any other code just logs the code and error.
            if (www.responseCode == 200)
            {
                // Surrounding whitespace is trimmed before parsing.
                ServerListResponse serverList = JsonUtility.FromJson<ServerListResponse>(www.downloadHandler.text.Trim());

                if (serverList != null)
                {
                    print("Successful refresh!");
                    print($"Received a response with {serverList.count} servers.");

                    if (mainStatusText != null)
                        mainStatusText.text = string.Format("{0} servers online.", serverList.count);

                    // Replaces the cached entries wholesale, then rebuilds the rows with the
                    // current search text.
                    serverListEntries = serverList.servers;
                    popupStatusText.text = "";

                    UpdateListUI(SearchField.text);
                }
                else
                    Debug.LogError($"Failed to refresh the server list! The response couldn't be parsed.");
            }
            else
            {
                Debug.LogError($"Failed to refresh the server list! The error returned was: {www.responseCode}\n{www.error}");
            }
            // Reset on both the success and failure paths so later refreshes can run.
            isBusy = false;
        }
    }

    void DestroyOldServers()
    {
        foreach (ServerListItem s in serverItems)
            Destroy(s.gameObject);

        serverItems.Clear();
    }

    public void UpdateListUI(string search)
    {
        // Every rebuild destroys all rows and instantiates new ones; none are reused.
        DestroyOldServers();

        foreach (ServerDetails entry in serverListEntries)
        {
            // The name match ignores case, e.g. "lobby" matches "Main Lobby"; the ip match is a
            // case-sensitive substring.
            bool matches = entry.name.ToLower().Contains(search.ToLower()) || entry.ip.Contains(search);

            // An empty search shows every entry.
            if (string.IsNullOrEmpty(search) | matches)
            {
                ServerListItem item = Instantiate(serverItemTemplate, ServerItemHolder);
                item.Init(entry);
                item.gameObject.SetActive(true);
                serverItems.Add(item);
            }
        }
    }
}
