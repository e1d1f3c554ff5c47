/*
 * Join-server form that prefills the address from the network manager. It shows client network
 * errors and reports connection exceptions as text.
 */
using System;
using UnityEngine;
using TMPro;
using Mirror;

public class UIJoinServer : MonoBehaviour
{
    public TMP_InputField AddressField;
    public TMP_Text ErrorText;

    void Start()
    {
        AddressField.text = CCNetworkManager.instance.networkAddress;
        NetworkClient.OnErrorEvent += (Exception error) =>
        {
            ErrorText.text = error.Message;
        };
    }

    public void JoinServer()
    {
        try
        {
            CCNetworkManager.JoinServer(AddressField.text);
        }
        catch (Exception e)
        {
            string message = e.Message;
            // One known URI parse message is shortened; any other message is shown as is.
            switch (message)
            {
                case "Invalid URI: The hostname could not be parsed.":
                    message = "Invalid hostname";
                    break;
            }
            ErrorText.text = message;
        }
    }
}
