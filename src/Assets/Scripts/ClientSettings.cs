/*
 * Loads, saves and applies client preferences such as audio volume, stored as JSON in PlayerPrefs.
 * Assigning loadedSettings raises the change event, which applies the volume, and then saves.
 * Loading runs by itself at startup, except in WebGL builds.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class ClientSettingsData {
    public float volume = 0.1f;
}

public static class ClientSettings
{
    static string SETTINGS_PREFS => "PlayerSettings";

    static ClientSettingsData settings;

    public static UnityEvent<ClientSettingsData> OnSettingsChanged = new UnityEvent<ClientSettingsData>();
    
    /// <summary>
    /// Current Loaded Settings Data
    /// </summary>
    public static ClientSettingsData loadedSettings
    {
        get { return settings; }
        set
        {
            settings = value;
            OnSettingsChanged.Invoke(settings);
            Save();
        }
    }

    [RuntimeInitializeOnLoadMethod]
    static void Load()
    {
        // On WebGL no listener is added and the settings stay null.
        if (Application.platform == RuntimePlatform.WebGLPlayer) return;

        OnSettingsChanged.AddListener(ApplyLoadedSettings);
        
        try {
            // When nothing is stored, the JSON of a default object is parsed, which gives a volume
            // of 0.1.
            loadedSettings = JsonUtility.FromJson<ClientSettingsData>(PlayerPrefs.GetString(SETTINGS_PREFS, JsonUtility.ToJson(new ClientSettingsData())));
        } catch(Exception e) {
            Debug.LogError("Failed to load client settings: " + e.Message);
        }
    }

    public static void Save() {
        PlayerPrefs.SetString(SETTINGS_PREFS, JsonUtility.ToJson(loadedSettings));
        // Save raises the event again, so a single assignment to loadedSettings applies the
        // settings twice.
        OnSettingsChanged.Invoke(settings);
        PlayerPrefs.Save();
    }

    static void ApplyLoadedSettings(ClientSettingsData settings)
    {
        AudioListener.volume = settings.volume;
    }
}
