/*
 * Drives the chat panel. It fades between two opacities depending on focus, hover and a hide
 * timer. It rebuilds the message text from the ChatService logs on each received message and sends
 * typed text when Enter is pressed. All of this runs only while a local player exists; otherwise
 * the panel is fully transparent.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIChatWidget : MonoBehaviour
{
    [Header("Effects")]
    public CanvasGroup canvasGroup;
    [Range(0, 1)] public float HiddenOpacity = 0.25f;
    [Range(0, 1)] public float ShowingOpacity = 1;
    float opacity;
    public float TransitionSpeed = 5;

    [Header("UI")]
    public TMP_InputField MessageField;
    public TMP_Text MessageText;
    public ScrollRect scrollView;

    public LayoutGroup[] layouts;

    public bool active { get { return EventSystem.current.currentSelectedGameObject == MessageField.gameObject; } }
    public bool showing { get; private set; }

    public bool mouseHover { get; private set; }
    float hideDelayTimer = 0;
    public void SetMouseHoverState(bool state)
    {
        if (!state)
        {
            // Leaving the panel keeps it shown for two more seconds.
            hideDelayTimer = 2;
        }

        mouseHover = state;
    }

    public static UIChatWidget instance;
    private void Awake()
    {
        instance = this;
    }

    void Start()
    {
        MessageText.text = "";
        // The listener is kept in a field so that OnDestroy can remove the same delegate.
        ChatService.OnReceiveMessage.AddListener(onReceiveMessage = (string message, bool fx) =>
        {
            hideDelayTimer = 3;

            MessageText.text = "";
            int logIndex = 0;
            foreach (string log in ChatService.instance.ChatLogs)
            {
                MessageText.text += (logIndex == 0 ? "" : "\n") + log;
                logIndex++;
            }

            for (int i = 0; i < layouts.Length; i++)
            {
                // The forced rebuild updates the content height immediately; Update compares that
                // height against viewHeight to scroll to the newest line.
                LayoutRebuilder.ForceRebuildLayoutImmediate(layouts[i].GetComponent<RectTransform>());
            }
        });
    }

    UnityAction<string, bool> onReceiveMessage;
    void OnDestroy()
    {
        ChatService.OnReceiveMessage.RemoveListener(onReceiveMessage);
    }

    void Update()
    {
        if (Player.GetLocal())
        {
            showing = active || mouseHover || hideDelayTimer > 0;
            if (hideDelayTimer > 0) hideDelayTimer -= Time.deltaTime;

            // Moves a fraction of the gap each frame. For example, speed 5 at 0.02 s per frame
            // closes 10 percent of the remaining difference.
            opacity = Mathf.Lerp(opacity, showing ? ShowingOpacity : HiddenOpacity, TransitionSpeed * Time.deltaTime);
            canvasGroup.alpha = opacity;

            MessageField.interactable = Player.GetLocal().permissions.sendChatMessage;
            ((TMP_Text)MessageField.placeholder).text = Player.GetLocal().permissions.sendChatMessage ? "Type message..." : "<color=#FF0000>Chat disabled";

            if (showing && Input.GetKeyDown(KeyCode.Return) && !string.IsNullOrEmpty(MessageField.text))
            {
                // Messages are cut to at most 350 characters. The field is then cleared and
                // refocused for the next message.
                ChatService.instance.SendPlayerMessage(Player.GetLocal().Username, MessageField.text.Substring(0, System.Math.Min(350, MessageField.text.Length)));
                MessageField.text = "";
                MessageField.ActivateInputField();
            }

            if (viewHeight != scrollView.content.rect.height)
            {
                // A normalized position of 0 is the bottom of the scroll view, where the newest
                // line sits.
                scrollView.normalizedPosition = new Vector2(0, 0);
                viewHeight = scrollView.content.rect.height;
            }
        }
        else
        {
            canvasGroup.alpha = 0;
        }
    }

    float viewHeight;
}
