/*
 * Once the client world loads, seeds a slider from the local player's brush size and writes each
 * later slider change back to the player, echoing it in a label.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BrushSizeUI : MonoBehaviour
{
    public Slider slider;
    public TMP_Text text;

    void Start()
    {
        World.OnClientLoad.AddListener(() =>
        {
            slider.value = Player.GetLocal().BrushSize;
            slider.onValueChanged.AddListener(val =>
            {
                UpdateUI();
            });
            UpdateUI();
        });
    }

    void UpdateUI() {
        // The cast truncates, so a slider value of 3.7 becomes a brush size of 3.
        Player.GetLocal().BrushSize = (int)slider.value;
        text.text = Player.GetLocal().BrushSize.ToString();
    }
}
