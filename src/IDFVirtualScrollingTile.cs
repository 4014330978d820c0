/*
 * Virtual scrolling tile with a settable item index, a backing-item callback, and its own dfPanel.
 */
using UnityEngine;

public interface IDFVirtualScrollingTile
{
    int VirtualScrollItemIndex { get; set; }
    void OnScrollPanelItemVirtualize(object backingListItem);
    dfPanel GetDfPanel();
}
