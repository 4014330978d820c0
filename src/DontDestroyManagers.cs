/*
 * Empty singleton component; all behaviour comes from its Singleton base.
 */
using UnityEngine;

public class DontDestroyManagers : Singleton<DontDestroyManagers> {
	
	
}
