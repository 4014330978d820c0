/*
 * Recycles a small pool of item controls inside a dfScrollPanel so that a long data list can
 * scroll without one control per entry. A sprite added to the panel is sized to the full content
 * length so the panel has something to scroll, and item controls are added as its children.
 * Populate and Add set the data and call RepositionItems. That method recomputes the per-line and
 * needed counts, resizes the sprite, and calls UpdateItems, which picks the visible index range,
 * reuses controls outside it and creates new ones only when none are free. Callers fill each
 * control through OnBindData, which receives the control, its data index and the data object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Daikon Forge/User Interface/Panel Addon/Recycle Scroll AddOn")]
public class dfRecycleScroll : MonoBehaviour
{
    /// <summary>
    /// Pairs a pooled control with the data index it currently shows; the index is rewritten
    /// whenever the control is recycled for another entry.
    /// </summary>
    private class ItemElement
    {
        public dfControl _control;
        public int _dataIndex;

        public ItemElement(dfControl control, int dataIndex)
        {
            this._control = control;
            this._dataIndex = dataIndex;
        }
    }

    #region FIELDS

    [SerializeField]
    protected dfControl itemControlPrefab;

    [SerializeField]
    protected dfScrollPanel panel;

    [SerializeField]
    protected int linePadding = 0;

    [SerializeField]
    protected bool isDirty;

    [SerializeField]
    IList ItemData;

    [SerializeField]
    protected dfControl dummy;

    /// <summary>
    /// Every pooled control, visible or hidden; it grows only in UpdateItems and is emptied by
    /// Clear.
    /// </summary>
    List<ItemElement> items = new List<ItemElement>();
    /// <summary>
    /// Cached by RepositionItems and used as the divisor for row/column placement, so it must be
    /// set before any item is positioned.
    /// </summary>
    int maxItemPerLine = 0;
    int neededItemCount = 0;

    #endregion    

    #region PROPERTIES
    public int WidthPerItem
    {
        // Item width capped at the panel width plus horizontal flow padding, floored; e.g. item
        // 120, panel 300, padding 10 gives 130.
        get { return Mathf.FloorToInt(Mathf.Min(this.itemControlPrefab.Width, this.panel.Width) + this.panel.FlowPadding.horizontal); }
    }

    public int HeightPerItem
    {
        get { return Mathf.FloorToInt(Mathf.Min(this.itemControlPrefab.Height, this.panel.Height) + this.panel.FlowPadding.vertical); }
    }

    int MaxItemPerLine
    {
        get
        {
            // Counts items across one line, perpendicular to the flow: rows for horizontal flow,
            // columns otherwise; e.g. width 300, scroll padding 20, 130 per item gives
            // floor(280/130) = 2.
            if (this.panel.FlowDirection == dfScrollPanel.FlowDirectionType.Horizontal)
                return Mathf.FloorToInt((this.panel.Height - this.panel.ScrollPadding.vertical) / this.HeightPerItem);
            else
                return Mathf.FloorToInt((this.panel.Width - this.panel.ScrollPadding.horizontal) /this.WidthPerItem);
        }
    }

    public System.Action<dfControl, int, object> OnBindData;

    int NeededItemCount
    {
        get
        {
            int factor;
            // Visible lines along the flow plus one partial line plus linePadding lines on each
            // side; e.g. height 400, 100 per item, linePadding 1 gives ceil(500/100) + 2 = 7
            // lines.
            if (this.panel.FlowDirection == dfScrollPanel.FlowDirectionType.Horizontal)
                factor = Mathf.CeilToInt((this.panel.Width - this.panel.ScrollPadding.horizontal + this.WidthPerItem) / this.WidthPerItem) + this.linePadding * 2;
            else
                factor = Mathf.CeilToInt((this.panel.Height - this.panel.ScrollPadding.vertical + this.HeightPerItem) / this.HeightPerItem) + this.linePadding * 2;

            // Reads the cached field rather than MaxItemPerLine, so with 2 per line the example
            // above needs 14 controls.
            return factor * this.maxItemPerLine;
        }
    }

    Vector2 ScrollPosition
    {
        // Reads the scroll position through the sprite's parent panel, and reports zero until the
        // sprite exists.
        get { return this.dummy != null? this.dummy.Parent.GetComponent<dfScrollPanel>().ScrollPosition : Vector2.zero; }
        set
        {
            if (this.dummy == null)
                return;

            this.dummy.Parent.GetComponent<dfScrollPanel>().ScrollPosition = value;
        }
    }
    #endregion

    #region MONOBEHAVIOUR
    void Awake()
    {
        this.ItemData = new List<object>();
        this.panel = this.panel ?? this.GetComponent<dfScrollPanel>();
        if (this.panel != null)
        {
            this.panel.ScrollPositionChanged += this.OnScrollPositionChanged;
            this.panel.SizeChanged += this.OnScrollSizeChanged;
            // Automatic layout is turned off because this script places every item itself.
            this.panel.AutoLayout = false;
            this.panel.AutoReset = true;
        }
    }
    #endregion

    #region PUBLIC FUNCTION
    public void RebindData()
    {
        foreach (ItemElement x in this.items)
        {
            // Skips controls whose index is past the end of the data, e.g. after the list shrank.
            if (x._dataIndex < this.ItemData.Count)
                this.BindData(x);
        }
    }

    public void Add(object item, int limit = 0)
    {
        // Newest item goes first; a positive limit trims the oldest entries from the end.
        this.ItemData.Insert(0, item);

        while (limit > 0 && this.ItemData.Count > limit)
            this.ItemData.RemoveAt(this.ItemData.Count - 1);

        var prevPosition = this.ScrollPosition;
        this.Populate(this.ItemData);

        // Populate resets scrolling to zero, so a scrolled view is restored shifted by one item's
        // height to follow the entries pushed down by the insert.
        if (prevPosition != Vector2.zero)
        {
            Vector2 offset;
            if (this.panel.FlowDirection == dfScrollPanel.FlowDirectionType.Horizontal)
                offset = new Vector2(this.HeightPerItem, 0);
            else
                offset = new Vector2(0, this.HeightPerItem);

            this.ScrollPosition = prevPosition + offset;
        }
    }

    public void Populate(IList range)
    {
        // Scrolling is reset before the data is swapped in, so UpdateItems starts from the top.
        this.ScrollPosition = Vector2.zero;
        this.ItemData = range;
        this.RepositionItems();
    }

    public void Clear()
    {
        this.ItemData.Clear();
        // With the pool emptied, the next UpdateItems creates fresh controls.
        this.items.Clear();
        if (this.dummy != null)
            this.dummy.Clear();
    }
    #endregion

    #region PRIVATE FUNCTION

    void OnScrollPositionChanged(dfControl control, Vector2 position)
    {
        this.UpdatePosition(position);
    }

    void OnScrollSizeChanged(dfControl control, Vector2 size)
    {
        this.RepositionItems();
    }

    void RepositionItems()
    {
        // Order matters: NeededItemCount and positioning both read maxItemPerLine, and the needed
        // count is capped at the data count.
        this.maxItemPerLine = this.MaxItemPerLine;
        this.neededItemCount = Mathf.Min(this.ItemData.Count, this.NeededItemCount);

        PopulateScrollPanel();
        // After the visible range is refreshed, every pooled control is repositioned because the
        // item step may have changed with the panel size.
        this.OnScrollPositionChanged(this.panel, this.panel.ScrollPosition);

        for (int x = 0; x < items.Count; ++x)
        {
            this.SetRelativePositionAtIndex(items[x]._control, items[x]._dataIndex);
        }
    }

    void UpdatePosition(Vector2 position)
    {
        int startIndex;
        if (this.panel.FlowDirection == dfScrollPanel.FlowDirectionType.Horizontal)
        {
            int id = Mathf.FloorToInt(position.x / this.WidthPerItem) - this.linePadding;
            startIndex = id < 0 ? 0 : id * this.maxItemPerLine;
        }
        else
        {
            int id = Mathf.FloorToInt(position.y / this.HeightPerItem) - this.linePadding;
            startIndex = id < 0 ? 0 : id * this.maxItemPerLine;
        }

        this.UpdateItems(startIndex);
    }

    void SetRelativePositionAtIndex(dfControl control, int index)
    {
        if (this.panel.FlowDirection == dfScrollPanel.FlowDirectionType.Horizontal)
        {
            // Horizontal flow fills columns: the remainder gives the row and the quotient gives
            // the column; e.g. index 5 with 2 per line lands in row 1, column 2.
            var y = this.HeightPerItem * (index % this.maxItemPerLine) + this.panel.FlowPadding.top;
            var x = this.WidthPerItem * (Mathf.FloorToInt(index / this.maxItemPerLine)) + this.panel.FlowPadding.left;
            control.RelativePosition = new Vector3(x, y, control.RelativePosition.z);
        }
        else
        {
            var y = this.HeightPerItem * (Mathf.FloorToInt(index / this.maxItemPerLine)) + this.panel.FlowPadding.top;
            var x = this.WidthPerItem * (index % this.maxItemPerLine) + this.panel.FlowPadding.left;
            control.RelativePosition = new Vector3(x, y, control.RelativePosition.z);
        }
    }

    void UpdateItems(int startIndex)
    {
        if (this.ItemData == null)
            return;
    
        // Inclusive end index, clamped to the last data entry; e.g. start 4, needed 14, count 10
        // gives 9.
        int endIndex = startIndex + this.neededItemCount > this.ItemData.Count ? this.ItemData.Count - 1 : startIndex + this.neededItemCount - 1;
        List<ItemElement> offscreenElements = new List<ItemElement>();
        for (int x = 0; x < items.Count; ++x)
        {
            // Controls outside the range become free for reuse, and those inside are made visible.
            if (items[x]._dataIndex > endIndex || items[x]._dataIndex < startIndex)
                offscreenElements.Add(items[x]);
            else
                items[x]._control.IsVisible = true;
        }

        for (int x = startIndex; x <= endIndex;++x)
        {
            // A control already showing this index is only rebound, not moved.
            var found = items.Find(a => a._dataIndex == x);
            if (found == null)
            {
                if (offscreenElements.Count > 0)
                {
                    // Reuses the first free control by giving it the new index, position and data.
                    offscreenElements[0]._dataIndex = x;
                    this.SetRelativePositionAtIndex(offscreenElements[0]._control, x);
                    offscreenElements[0]._control.IsVisible = true;
                    this.BindData(offscreenElements[0]);
                    offscreenElements.RemoveAt(0);
                }
                else
                {
                    // The pool grows only when no free control is left.
                    var itemElement = new ItemElement(dummy.AddPrefab(this.itemControlPrefab.gameObject), x);
                    this.SetRelativePositionAtIndex(itemElement._control, x);
                    itemElement._control.gameObject.SetActive(true);
                    this.BindData(itemElement);
                    items.Add(itemElement);
                }
            }
            else
                this.BindData(found);
        }

        // Leftover free controls stay in the pool but are hidden.
        if (offscreenElements.Count > 0)
            for (int x = 0; x < offscreenElements.Count;++x)
                offscreenElements[x]._control.IsVisible = false;
    }

    void PopulateScrollPanel()
    {
        // The sprite is created on the first reposition.
        if (this.dummy == null)
            this.dummy = this.panel.AddControl<dfSprite>();

        if (this.panel.FlowDirection == dfScrollPanel.FlowDirectionType.Horizontal)
        {
            this.dummy.Height = Mathf.FloorToInt(this.panel.Height - this.panel.ScrollPadding.vertical) - 2;
            // Content length is the number of lines times the uncapped item step; e.g. 10 items, 2
            // per line, 130 step gives 5 × 130 = 650.
            this.dummy.Width = Mathf.CeilToInt((float)this.ItemData.Count / this.maxItemPerLine) * (this.itemControlPrefab.Width + this.panel.FlowPadding.horizontal);
            this.dummy.RelativePosition = new Vector3(this.panel.ScrollPadding.left + this.panel.ScrollPosition.x, this.panel.ScrollPadding.top, this.dummy.RelativePosition.z);
        }
        else
        {
            this.dummy.Height = Mathf.CeilToInt((float)this.ItemData.Count / this.maxItemPerLine) * (this.itemControlPrefab.Height + this.panel.FlowPadding.vertical);
            this.dummy.Width = Mathf.FloorToInt(this.panel.Width - this.panel.ScrollPadding.horizontal) -2;
            this.dummy.RelativePosition = new Vector3(this.panel.ScrollPadding.left, this.panel.ScrollPadding.top + this.panel.ScrollPosition.y, this.dummy.RelativePosition.z);
        }
    }

    void BindData(ItemElement element)
    {
        // Without a callback, controls are positioned but never filled.
        if (this.OnBindData == null)
            return;

        this.OnBindData(element._control, element._dataIndex,this.ItemData[element._dataIndex]);
    }
    #endregion
}
