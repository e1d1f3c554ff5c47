/*
 * Hides the button object on WebGL; its handlers start a server-only or host session on the
 * scene's NetworkManager.
 */
using UnityEngine;
using Mirror;

public class StartServerButton : MonoBehaviour
{
    private void Start()
    {
        if (Application.platform == RuntimePlatform.WebGLPlayer)
            gameObject.SetActive(false);
    }

    public void StartServer()
    {
        FindObjectOfType<NetworkManager>().StartServer();
    }
    public void StartHost()
    {
        FindObjectOfType<NetworkManager>().StartHost();
    }
}
