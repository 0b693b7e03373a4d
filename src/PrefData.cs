/*
 * Serializable preference holders: Pref bundles a string, an int and a float, and PrefData wraps a
 * string-keyed dictionary created empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[Serializable]
public struct Pref  {
	public string stringValue;
	public int intValue;
	public float floatValue;

	public Pref(string stringVal, int intVal, float floatVal){
		stringValue = stringVal;
		intValue = intVal;
		floatValue = floatVal;
	}
}

[Serializable]
public class PrefData{

	[SerializeField]
	public Dictionary<string, object> prefs;

	public PrefData(){
		prefs = new Dictionary<string, object> ();
	}

}
