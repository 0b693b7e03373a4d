/*
 * Asset mapping FSMType values to PlayMaker FSMs. GetFSM scans the array in order and returns the
 * first match, or null if none matches.
 */
using System;
using HutongGames.PlayMaker;
using UnityEngine;

[Serializable]
[CreateAssetMenu]
public class FSMHolder : ScriptableObject
{
	public FSMReference[] fsms;
	
	public PlayMakerFSM GetFSM(FSMType fsmType)
	{
		for(int i = 0; i < fsms.Length; i++)
		{
			if(fsms[i].type==fsmType)
			{
				return fsms[i].fsm;
			}
		}
		
		return null;
	}
	
	[Serializable]
	public class FSMReference
	{
		public FSMType type;
		public PlayMakerFSM fsm;
	}
}
