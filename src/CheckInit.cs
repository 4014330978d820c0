/*
 * Each construction appends its message to a shared static list and logs the whole list so far.
 */
using UnityEngine;

public class CheckInit  {

	public static string checkList = string.Empty;
	
	public CheckInit(string initMsg){
		CheckInit.checkList += initMsg + "\n";
		Debug.Log("CheckInit for: " + initMsg + "\n\nCheckList:\n" + CheckInit.checkList);
	}
}
