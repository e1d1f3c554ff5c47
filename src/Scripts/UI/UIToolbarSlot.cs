/*
 * One toolbar cell that shows a highlight and an item sprite, and forwards selection of its index
 * to the local player.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIToolbarSlot : MonoBehaviour
{
    public Image BackgroundImage;
    public Image ItemSprite;
    public Color DeselectedColor = new Color(0, 0, 0, 0.5f);
    public Color SelectedColor = new Color(1, 1, 1, 0.5f);

    int myIndex;
    public void Init(int myIndex)
    {
        this.myIndex = myIndex;
    }

    public void UpdateVisual(bool selected, string item)
    {
        BackgroundImage.color = selected ? SelectedColor : DeselectedColor;
        // Unknown item names leave the previous sprite in place.
        if (Block.Exists(item))
            ItemSprite.sprite = Block.Load(item).sprite;
    }

    public void SelectMe()
    {
        Player.GetLocal().SelectItem(myIndex);
    }
}
