/*
 * Adds no behaviour of its own, so the move runs on the CustomMoveLogic base alone.
 */
using UnityEngine;

public class CallThunderMove : CustomMoveLogic {
}
