/*
 * Renders the item toolbar by cloning a slot template per item and marking the selected index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIToolbar : MonoBehaviour
{
    public UIToolbarSlot slotTemplate;

    List<UIToolbarSlot> generatedSlots = new List<UIToolbarSlot>();

    void GenerateSlots(int slotCount)
    {
        // Slots are built only once, sized by the first item array passed in.
        if (generatedSlots.Count == 0)
        {
            for (int i = 0; i < slotCount; i++)
            {
                UIToolbarSlot slot = Instantiate(slotTemplate.gameObject, transform).GetComponent<UIToolbarSlot>();
                slot.Init(i);
                generatedSlots.Add(slot);
            }
        }
    }

    public void UpdateSlots(Block[] items, int selected)
    {
        GenerateSlots(items.Length);

        for (int i = 0; i < items.Length; i++)
        {
            // A selected index outside the array highlights no slot.
            generatedSlots[i].UpdateVisual(i == selected, items[i].name);
        }
    }
}
