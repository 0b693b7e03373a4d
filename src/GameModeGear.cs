/*
 * Store gear type that adds no members beyond its StoreGear base.
 */
using UnityEngine;

public class GameModeGear : StoreGear {
}
