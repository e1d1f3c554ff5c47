/*
 * Fires OnSelected or OnDeselected when the manager's selected page changes. Deselect fires only
 * if this button was the previous page, or on the first check.
 */
using UnityEngine;
using UnityEngine.Events;

public class PageButton : MonoBehaviour
{
    public PageManager pageManager;
    public int pageIndex;

    public UnityEvent
        OnSelected = new UnityEvent(),
        OnDeselected = new UnityEvent();

    private int prevIndex = -1;

    void Update()
    {
        if (prevIndex != pageManager.selectedPage)
        {
            if (pageIndex == pageManager.selectedPage)
                OnSelected.Invoke();
            else if (prevIndex == pageIndex || prevIndex == -1)
                OnDeselected.Invoke();

            prevIndex = pageManager.selectedPage;
        }
    }
}
