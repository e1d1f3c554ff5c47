/*
 * Renders a camera manually each frame into a screen-sized texture shown in a UI image. A new
 * texture is built whenever the screen size changes, and this also runs in the editor.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteAlways]
public class LocalCursorRenderer : MonoBehaviour
{
    public Camera camera;
    public RawImage Output;

    RenderTexture texture;

    int width;
    int height;

    void Update() {
        if (width != Screen.width || height != Screen.height) {
            UpdateTexture();
            width = Screen.width;
            height = Screen.height;
        }

        camera.Render();
    }

    void UpdateTexture() {
        texture = new RenderTexture(Screen.width, Screen.height, 0);
        camera.targetTexture = texture;
        Output.texture = texture;
    }
}
