/*
 * Translates ids through a dictionary held by a static instance, returning the id itself when no
 * entry exists; InitLocation must run before the instance is used.
 */
using System.Collections.Generic;
using UnityEngine;

public class LocManager{

	public static LocManager instance;
	
	private Dictionary<string, string> translations;

	private LocManager(LoactionType location){
		translations = new Dictionary<string, string>();
	}

	public static void InitLocation(LoactionType location){
		instance = new LocManager(location);
	}

	public string Translate(string transId){
		string retVal;

		if(translations.TryGetValue(transId, out retVal))
			return retVal;
	
		return transId;
	}
}
