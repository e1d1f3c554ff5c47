/*
 * Shows one CanvasGroup page at a time, fading the selected page in and the others out. A change
 * to selectedPage is caught in Update and passed to SelectPage. SelectPage clamps the index, gives
 * input only to the selected page, and fires OnSelect on it and OnDeselect on every other page.
 */
using UnityEngine;
using UnityEngine.Events;

public class PageManager : MonoBehaviour
{
    public float TransitionSpeed = 5f;

    public Page[] Pages;
    public int selectedPage = 0;
    public bool selectOnStart;

    private int prevSelect = -1;

    private void Start()
    {
        Pages[selectedPage].canvasGroup.alpha = 0;
        prevSelect = selectedPage;
        if (selectOnStart) SelectPage(selectedPage);
    }

    void Update()
    {
        if (selectedPage != prevSelect)
        {
            SelectPage(selectedPage);
            prevSelect = selectedPage;
        }

        // Fading runs only while the selected page is below full alpha.
        if (Pages[selectedPage].canvasGroup.alpha < 1f)
            for (int i = 0; i < Pages.Length; i++)
            {
                Pages[i].canvasGroup.alpha = Mathf.Lerp(Pages[i].canvasGroup.alpha, (i == selectedPage) ? 1 : 0, TransitionSpeed * Time.deltaTime);
            }
    }

    public void SelectPage(int index)
    {
        // Out-of-range indexes clamp: -2 gives 0, and 7 with five pages gives 4.
        selectedPage = (index < 0) ? 0 : (index >= Pages.Length) ? Pages.Length - 1 : index;

        for (int i = 0; i < Pages.Length; i++)
        {
            Pages[i].canvasGroup.interactable = i == selectedPage;
            Pages[i].canvasGroup.blocksRaycasts = i == selectedPage;
            if (i == selectedPage)
                Pages[i].OnSelect.Invoke();
            else Pages[i].OnDeselect.Invoke();
        }
    }

    [System.Serializable]
    public class Page
    {
        public CanvasGroup canvasGroup;
        public UnityEvent
            OnSelect = new UnityEvent(),
            OnDeselect = new UnityEvent();
    }
}
