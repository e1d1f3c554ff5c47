/*
 * Shows a persistent overlay while the client connects, a scene loads, or the world loads on the
 * client. A prefab from Resources is created at startup and kept across scenes. Update polls the
 * loading property each frame, eases the canvas group's alpha toward 1 or 0, and blocks input only
 * while loading.
 */
using Mirror;
using TMPro;
using UnityEngine;

public class LoadingScreen : MonoBehaviour
{
    #region Resource Loading

    private const string RESOURCE_NAME = "UI/LoadingScreen";

    [RuntimeInitializeOnLoadMethod]
    static void Create()
        => DontDestroyOnLoad(GameObject.Instantiate(Resources.Load(RESOURCE_NAME)) as GameObject);

    #endregion

    bool loading =>
        NetworkClient.isConnecting || (World.instance && !World.instance.clientLoaded) || NetworkManager.loadingSceneAsync != null && !NetworkManager.loadingSceneAsync.isDone;

    public float FadeSpeed = 15f;

    public GameObject Canvas;
    public TMP_Text LoadingText;

    public CanvasGroup canvasGroup;

    void Update()
    {
        bool loadingSwitch = loading;

        canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, loadingSwitch ? 1f : 0f, FadeSpeed * Time.deltaTime);
        canvasGroup.interactable = loadingSwitch;
        canvasGroup.blocksRaycasts = loadingSwitch;

        if (loadingSwitch)
        {
            // World progress wins over scene progress, and the connecting text appears only when
            // neither applies. A loadProgress of 0.42 reads 42%.
            if (World.instance)
                LoadingText.text = $"Loading world...\n({(int)(World.instance.loadProgress * 100)}%)";
            else if (NetworkManager.loadingSceneAsync != null && !NetworkManager.loadingSceneAsync.isDone)
                LoadingText.text = $"Loading...\n({NetworkManager.loadingSceneAsync.progress * 100}%)";
            else if (NetworkClient.isConnecting)
                LoadingText.text = $"Connecting to server...\n({CCNetworkManager.instance.networkAddress}:{CCNetworkManager.instance.webTransport.port})";
        }
    }
}
