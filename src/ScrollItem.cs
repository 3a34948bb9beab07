/*
 * Hides scroll-list entries that are off view: each frame it checks whether the item's world
 * rectangle overlaps the scroll area's, then enables or disables the listed Image, Text and Button
 * components and sets the listed GameObjects active to match. Nothing is changed until a scroll
 * area is assigned; SetScrollArea assigns it and refreshes at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollItem : MonoBehaviour
{
    public RectTransform scrollArea;
    public RectTransform itemTransform;

    public GameObject[] itemGameObjects;
    public Image[] itemImages;
    public Button[] itemButtons;
    public Text[] itemText;

    /// <summary>
    /// Allocated once in Awake and reused by every IsVisible call; the scroll area's corner array
    /// is allocated on each call.
    /// </summary>
    private Vector3[] itemCorners;

    public bool enableOptimization = true;

    void Awake()
    {
        itemCorners = new Vector3[4];
    }

    public void SetScrollArea(RectTransform area)
    {
        scrollArea = area;
        UpdateItemComponents();
    }

    public bool IsVisible()
    {
        Vector3[] scrollCorners = new Vector3[4];
        scrollArea.GetWorldCorners(scrollCorners);

        itemTransform.GetWorldCorners(itemCorners);

        // GetWorldCorners returns bottom-left, top-left, top-right and bottom-right, so elements 0
        // and 2 give the minimum and maximum. Example: (0,0) and (100,50) give a rect 100 wide and
        // 50 tall.
        Rect scrollRect = new Rect(scrollCorners[0].x, scrollCorners[0].y,
            scrollCorners[2].x - scrollCorners[0].x,
            scrollCorners[2].y - scrollCorners[0].y);

        Rect thisItemRect = new Rect(itemCorners[0].x, itemCorners[0].y,
            itemCorners[2].x - itemCorners[0].x,
            itemCorners[2].y - itemCorners[0].y);

        return thisItemRect.Overlaps(scrollRect);
    }

    /// <summary>
    /// With no scroll area assigned, all components keep their current state.
    /// </summary>
    public void UpdateItemComponents()
    {
        if (scrollArea == null)
            return;

        bool visible = IsVisible();
        SetImageComponents(visible, itemImages);
        SetTextComponents(visible, itemText);
        SetButtonComponents(visible, itemButtons);
        // Like the helpers below, a value is written only when it differs, which skips redundant
        // SetActive and enabled changes on every frame.
        for (int i = 0; i < itemGameObjects.Length; ++i)
            if (itemGameObjects[i].activeSelf != visible)
                itemGameObjects[i].SetActive(visible);
    }

    void Update()
    {
        // With the optimization off, visibility changes only through SetScrollArea or a direct
        // call to UpdateItemComponents.
        if (enableOptimization)
            UpdateItemComponents();
    }

    void SetTextComponents(bool enabled, Text[] components)
    {
        for (int i = 0; i < components.Length; ++i)
            if (components[i].enabled != enabled)
                components[i].enabled = enabled;
    }
    void SetButtonComponents(bool enabled, Button[] components)
    {
        for (int i = 0; i < components.Length; ++i)
            if (components[i].enabled != enabled)
                components[i].enabled = enabled;
    }
    void SetImageComponents(bool enabled, Image[] components)
    {
        for (int i = 0; i < components.Length; ++i)
            if (components[i].enabled != enabled)
                components[i].enabled = enabled;
    }
}
