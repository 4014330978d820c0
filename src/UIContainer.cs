/*
 * Shows or hides a UI group by toggling the active state of every descendant GameObject, including
 * inactive ones, while leaving its own GameObject untouched. The _isActive flag keeps repeated
 * Show or Hide calls from walking the hierarchy again.
 */
using UnityEngine;

public class UIContainer : MonoBehaviour 
{	
	protected bool _isActive;
	
	public virtual bool IsActive
	{
		get
		{
			return this._isActive;
		}
		// Setting IsActive changes only the flag, not the children. It does decide whether the
		// next Show or Hide call does anything.
		set
		{
			this._isActive = value;
		}
	}
	
	public virtual void Show() 
	{
		if(!_isActive)
		{
			_isActive = true;
			
			Transform[] childrens = this.GetComponentsInChildren<Transform>(true);
			
			foreach(Transform child in childrens)
			{
				if(child != this.transform)
				{
					child.gameObject.SetActive(true);
				}
			}
		}
	}
	
	public virtual void Hide() 
	{
		if(_isActive)
		{
			_isActive = false;
		
			Transform[] childrens = this.GetComponentsInChildren<Transform>(true);
			
			foreach(Transform child in childrens)
			{
				if(child != this.transform)
				{
					child.gameObject.SetActive(false);
				}
			}
		}
	}
}
