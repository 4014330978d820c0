/*
 * Shorthand that translates an id through the LocManager instance.
 */
using UnityEngine;

public class Tr {

	public static string t(string transId){
		return LocManager.instance.Translate(transId);
	}
}
