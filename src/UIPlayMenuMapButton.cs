/*
 * Binds a map to a play-menu button. Initialize stores the map (or a placeholder random-map entry
 * when given null), shows its texture and localized name, and subscribes to the section control so
 * that selecting this button asks the map roller to choose it. OnDestroy removes that
 * subscription. Select and Deselect toggle the selected state and disable or re-enable the linked
 * buttons.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using _GUI._Daikon.Core;
using Assets;
using Assets.maps;
using Match = System.Text.RegularExpressions.Match;
using Regex = System.Text.RegularExpressions.Regex;
using Rect = UnityEngine.Rect;

[Serializable]
public class UIPlayMenuMapButton : UIButton, IComparable<UIPlayMenuMapButton> {
	public Map MapObject;
	public dfLabel Label;
	public List<dfButton> Buttons;
	public dfTextureSprite mapSprite;
	public dfButton Button;
	public Material grayscaleMaterial;
	
	private bool particlesAreActive;

	private UISectionControl sectionControl;

	public void Initialize(Map map, Texture2D texture) {
		// A null map becomes a conquest-point entry labelled through the "randomMap" localization
		// key.
		if(map == null) {
			map = new Map();
			map.mapName = "Random";
			map.gameMode = GameMode.ConquestPoint;
			map.mapName = Singleton<MapManager>.instance.GetAllMatchMakingMaps();
			map.localizationKey = "randomMap";
		}

		MapObject = map;
		mapSprite.Texture = texture;
		Label.Text = Assets._Manager.LanguageManager.GetLocalizedString(map.localizationKey);
		Button = this.GetComponent<dfButton>();
		sectionControl = this.GetComponent<UISectionControl>();
		// The handler is attached only when a UISectionControl exists, and OnDestroy checks the
		// same field before detaching.
		if(sectionControl != null){
			sectionControl.onSelect += SectionControlOnOnSelect;
		}
	}

	private void OnDestroy(){
		if(sectionControl != null){
			sectionControl.onSelect -= SectionControlOnOnSelect;
		}
	}

	private void SectionControlOnOnSelect(dfControl sectionControl){
		Singleton<UIMapManager>.instance.mapRoller.SelectNewMap(sectionControl.GetComponent<dfButton>());
	}

	// Use this for initialization
	protected override void Start() 
	{
		base.Start();
		// Setting the flag first lets DisableSparks pass its guard, so every button starts with
		// sparks off.
		particlesAreActive = true;
		DisableSparks();
	}

	public override void Hide(){
		base.Hide();
	}

	// Update is called once per frame
	protected override void Update()
	{
		if(Control.IsVisible == false) return;
		
		base.Update();
	}

	private void OnEnable(){
	}

	private void OnDisable(){
	}

	public void Select() {
		IsSelected = true;
		
		foreach (dfButton button in Buttons) {
			button.Disable();
		}
	}
	
	public void Deselect() {
		IsSelected = false;
		
		foreach (dfButton button in Buttons) {
			button.Enable();
		}
	}

	public void ShowCircle() {
	}
	
	public void HideCircle() {
		DisableSparks();
	}	

	public int CompareTo(UIPlayMenuMapButton other) {
		// Sorting a list of these buttons orders them by ascending render order.
		return Control.RenderOrder.CompareTo(other.Control.RenderOrder);
	}

	private void DisableSparks(){
		if (particlesAreActive == false) return;
		
		particlesAreActive = false;
	}
	
	private void EnableSparks() {
		if(particlesAreActive) return;

		particlesAreActive = true;
	}

	public void OnButtonStateChanged(){
		foreach (dfButton button in Buttons) {
			// Copies this component's button state onto every linked button.
			button.State = this.button.State;
		}
	}
}
