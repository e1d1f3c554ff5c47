/*
 * Shows round-trip time in whole milliseconds while connected, so 0.0456 s reads 45 ms.
 */
using Mirror;
using UnityEngine;
using UnityEngine.UI;

public class PingText : MonoBehaviour
{
    public Text text;

    private void Update()
    {
        if (NetworkClient.isConnected)
            text.text = $"{(int)(NetworkTime.rtt * 1000)} ms";
    }
}
