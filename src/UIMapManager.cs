/*
 * Fills a scroll panel with one button per map name and forwards button clicks to the map roller.
 * RefreshMaps unhooks and clears the old buttons, then adds a divider before every name except the
 * first. It creates a button for each name found in AvailableMaps, scrolls back to the top,
 * restarts the roller and raises onMapsRefreshed. Start must have run first, because it fetches
 * the scroll panel and the roller.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.DFGUI.Scripts.Controls.Galmetec;
using Assets.maps;
using UnityEngine;

public class UIMapManager : Singleton<UIMapManager>
{
    public static System.Action onMapsRefreshed;
    [SerializeField]
    public List<MapPrefab> AvailableMaps;
    private dfScrollPanel scrollPanel;
    private UIPlayMenuMapButton currentMap;
    private List<UIPlayMenuMapButton> MapActiveButtons = new List<UIPlayMenuMapButton>();
    public GameObject MapButtonPrefab;
    public GameObject MapDivider;
    [HideInInspector]
    public dfMapsMenuRoller mapRoller;

    private dfControl control;
    public dfControl Control
    {
        get
        {
            // The control is looked up once on this object and cached.
            if(this.control == null)
            {
                this.control = this.GetComponent<dfControl>();
            }
            return this.control;
        }
        set { this.control = value; }
    }

    void Start()
    {
        this.scrollPanel = this.GetComponent<dfScrollPanel>();
        this.mapRoller = this.GetComponent<dfMapsMenuRoller>();
    }

    public void RefreshMaps(List<string> maps)
    {
        foreach (var item in this.MapActiveButtons)
        {
            item.Button.onClick -= this.OnMapClick;
        }
        this.scrollPanel.Clear();
        this.MapActiveButtons.Clear();
        bool first = true;
        foreach (var m in maps)
        {
            var mapType = m;
            // The divider is added before the prefab lookup, so an unknown name still leaves its
            // divider; for example, ["A","X","B"] with X unknown gives A, divider, divider, B.
            if (!first)
            {
                this.scrollPanel.AddPrefab(this.MapDivider);
            }
            else
            {
                first = false;
            }
            var mapPrefab = AvailableMaps.FirstOrDefault( a => a.MapName == mapType );
            if (mapPrefab == null)
                continue;
            var mapButton  = this.scrollPanel.AddPrefab(MapButtonPrefab);
            var mapButtonScript = mapButton.GetComponent<UIPlayMenuMapButton>();
            this.MapActiveButtons.Add(mapButtonScript);
            var amap = MapManager.instance.GetMap(mapPrefab.MapName);
            mapButtonScript.Initialize(amap, mapPrefab.Texture);
            mapButtonScript.Button.onClick += this.OnMapClick;
        }
        this.scrollPanel.ScrollPosition = new Vector2(this.scrollPanel.ScrollPosition.x, 0);
        // The roller's Start runs again here, after the new buttons exist and the scroll position
        // is reset.
        this.GetComponent<dfMapsMenuRoller>().Start();
        if(onMapsRefreshed != null)
        {
            onMapsRefreshed.Invoke();
        }
    }

    private void OnMapClick(dfButton obj)
    {
        this.mapRoller.SelectNewMap(obj);
    }
}
