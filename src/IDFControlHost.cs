/*
 * Ways to add a child dfControl: by generic type, by Type, as an instance, or from a prefab.
 */
using UnityEngine;

public interface IDFControlHost {

	T AddControl<T>() where T : dfControl;
	dfControl AddControl( System.Type controlType );
	void AddControl( dfControl child );
	dfControl AddPrefab( GameObject prefab );	

}
