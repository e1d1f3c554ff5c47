/*
 * At Start, finds the NetworkManager and its SimpleWebTransport. Unless running on WebGL or
 * launchType forbids it, it applies the player limit and port from ServerSettings and starts a
 * dedicated server. ServerSettings skips loading on WebGL, and this path is skipped there too.
 */
using UnityEngine;
using Mirror;
using Mirror.SimpleWeb;
using UnityEngine.SceneManagement;

public class ServerStarter : MonoBehaviour
{
    public enum LaunchType
    {
        LaunchAlways = 0,
        DontLaunchInEditor = 1,
        DontLaunch = 2,
    }

    [Header("Debug")]
    public LaunchType launchType;

    NetworkManager manager;
    SimpleWebTransport transport;

    bool launchServer
    {
        get
        {
            switch (launchType)
            {
                // DontLaunchInEditor starts only in builds; LaunchAlways and unlisted values start
                // everywhere.
                case LaunchType.DontLaunchInEditor: return !Application.isEditor;
                case LaunchType.DontLaunch: return false;
                default: return true;
            }
        }
    }

    private void Start()
    {
        manager = FindObjectOfType<NetworkManager>();
        transport = manager.GetComponent<SimpleWebTransport>();

        if (Application.platform != RuntimePlatform.WebGLPlayer && launchServer)
        {
            print("Starting server...");
            manager.maxConnections = ServerSettings.settings.playerLimit;
            // Set before StartServer so the transport listens on the configured port.
            transport.port = ServerSettings.settings.serverPort;
            
            manager.StartServer();
        }
    }
}
