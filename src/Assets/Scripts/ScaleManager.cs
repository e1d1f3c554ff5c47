/*
 * Eases a RectTransform's size toward scales[selected], snapping to it at Start; SetScale only
 * changes the index.
 */
using UnityEngine;

public class ScaleManager : MonoBehaviour
{
    public Vector2[] scales;
    public int selected;
    public float TransitionSpeed = 15f;

    RectTransform rect;

    private void Start()
    {
        rect = GetComponent<RectTransform>();
        rect.sizeDelta = scales[selected];
    }
    private void Update()
    {
        // At TransitionSpeed 15 and 60 fps, each frame closes about a quarter of the remaining
        // gap.
        rect.sizeDelta = Vector2.Lerp(rect.sizeDelta, scales[selected], TransitionSpeed * Time.deltaTime);
    }

    public void SetScale(int i)
    {
        selected = i;
    }
}
