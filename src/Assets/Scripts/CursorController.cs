/*
 * While enabled, moves this object each frame to the mouse's world position on the z = 0 plane,
 * and hides the system cursor while the app has focus.
 */
using UnityEngine;
using UnityEngine.UI;

public class CursorController : MonoBehaviour
{
    public bool Enabled = true;

    [Header("Visual")]
    public Image CursorSprite;

    void Update()
    {
        if (Enabled) {
            Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            mousePos.z = 0;
            transform.position = mousePos;
            if (Application.isFocused) {
                Cursor.visible = false;
                Cursor.lockState = CursorLockMode.None;
            }
        }
    }
}
