/*
 * Marker component with no members; its behaviour comes from PersistentSingleton.
 */
using UnityEngine;

public class DontDestroyUpdaterGUI : PersistentSingleton<DontDestroyUpdaterGUI>
{
}
