/*
 * Each frame sets this object's scale to orthographicSize times ReferenceCanvasSize over
 * ReferenceCameraSize, divided by Screen.height.
 */
using UnityEngine;

public class UICursorScaler : MonoBehaviour
{
    public float ReferenceCanvasSize = 0.02f;
    public float ReferenceCameraSize = 22;

    void Update()
    {
        float scale = (float)Screen.width / Screen.height / Screen.width * (Camera.main.orthographicSize * (ReferenceCanvasSize / ReferenceCameraSize));
        transform.localScale = new Vector3(scale, scale, 1);
    }
}
