/*
 * Singleton set in Awake that forwards toolbar updates to UIToolbar. F2 cycles uiMode 0, 1, 2, 0:
 * mode 0 shows both groups, mode 1 only ImporantUI, mode 2 neither.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerUI : MonoBehaviour
{
    public static PlayerUI instance;

    public GameObject GeneralUI;
    public GameObject ImporantUI;

    int uiMode = 0;

    [Header("Toolbar")]
    public UIToolbar toolbar;

    private void Awake()
    {
        instance = this;
    }

    private void Update()
    {
        GeneralUI.SetActive(uiMode == 0);
        ImporantUI.SetActive(uiMode <= 1);

        if (Input.GetKeyDown(KeyCode.F2))
        {
            uiMode = uiMode == 2 ? 0 : uiMode + 1;
        }
    }

    public void UpdateToolbar(Block[] items, int selected)
    {
        toolbar.UpdateSlots(items, selected);
    }
}
