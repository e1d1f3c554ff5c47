/*
 * Edits the saved username and cursor colour. Start copies User data into the field and sliders.
 * Any later edit rebuilds the colour, saves it through User.ChangeData and tints the local cursor
 * sprite.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class UIPlayerCustomization : MonoBehaviour
{
    [Header("Username")]
    public TMP_InputField UsernameField;

    [Header("Color")]
    public Image ColorPreview;
    public Slider RedColor;
    public Slider GreenColor;
    public Slider BlueColor;

    void Start()
    {
        UsernameField.text = User.data.name;
        RedColor.value = User.data.color.r;
        GreenColor.value = User.data.color.g;
        BlueColor.value = User.data.color.b;

        // The values are set before the listeners attach, so this single call applies them once.
        OnChange();

        UsernameField.onValueChanged.AddListener((string val) =>
        {
            OnChange();
        });
        RedColor.onValueChanged.AddListener((float val) =>
        {
            OnChange();
        });
        GreenColor.onValueChanged.AddListener((float val) =>
        {
            OnChange();
        });
        BlueColor.onValueChanged.AddListener((float val) =>
        {
            OnChange();
        });
    }

    void OnChange()
    {
        Color color = new Color(RedColor.value, GreenColor.value, BlueColor.value);
        ColorPreview.color = color;

        User.ChangeData(new UserData{ name = UsernameField.text, color = color });
        // Writes the validated name back, so rejected characters vanish from the field as they are
        // typed.
        UsernameField.text = User.data.name;

        FindObjectOfType<CursorController>().CursorSprite.color = color;
    }
}
