/*
 * Declares a Unity component that has no members or behaviour.
 */
using HutongGames.PlayMaker;
using Priority_Queue;

using UnityEngine;

public class NavGridDebugger : MonoBehaviour {
}
