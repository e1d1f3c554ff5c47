/*
 * Slides a UI element between preset anchored positions. Changing index, from code or the
 * inspector, starts an eased move from wherever the element is now to the chosen position over
 * TransitionLength seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BackgroundShift : MonoBehaviour
{
    RectTransform rect => GetComponent<RectTransform>();

    public float TransitionLength = 1f;
    public AnimationCurve ShiftCurve;

    public int index;
    /// <summary>
    /// Starts at -1 so the first Update always runs a transition to the current index.
    /// </summary>
    int prevIndex = -1;

    public Vector2 StartPos;
    public Vector2[] Positions;

    void Start() {
		rect.anchoredPosition = StartPos;
    }

    void Update() {
        if (index != prevIndex) {
            SetPosition(index);
            prevIndex = index;
        }
    }

    public void SetPosition(int newIndex) {
        // Out-of-range indexes are ignored, and a new move cancels any move in progress.
        if (newIndex < 0 || newIndex >= Positions.Length) return;
        StopAllCoroutines();
        index = newIndex;
        StartCoroutine(Transition(rect.anchoredPosition, Positions[index]));
    }

    IEnumerator Transition(Vector2 prevPos, Vector2 newPos) {
        float time = 0;
        while (time <= TransitionLength) {
            float progress = ShiftCurve.Evaluate(time/TransitionLength);

            rect.anchoredPosition = Vector2.Lerp(prevPos, newPos, progress);

            time += Time.deltaTime;

            yield return null;
        }
    }
}
