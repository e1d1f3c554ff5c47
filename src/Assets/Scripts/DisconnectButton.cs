/*
 * Stops whichever network role is running, checking host first, then dedicated server, then plain
 * client.
 */
using Mirror;
using UnityEngine;

public class DisconnectButton : MonoBehaviour
{
    public void Disconnect()
    {
        if (NetworkClient.isHostClient) FindObjectOfType<NetworkManager>().StopHost();
        else if (NetworkServer.active) FindObjectOfType<NetworkManager>().StopServer();
        else if (NetworkClient.active) FindObjectOfType<NetworkManager>().StopClient();
    }

}
