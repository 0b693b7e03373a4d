/*
 * Allows the move only on a CameoCharacter that is holding no captured projectile.
 */
using UnityEngine;

public class CameoSpawnNormalProjectile : SimpleCustomMoveLogic {

	CameoCharacter cameoCharacter;

	public override void Initialize (BrawlerCharacter bc) {
		base.Initialize (bc);

		// On any other character type only an error is logged. cameoCharacter stays null, so the
		// entry condition then always returns false.
		if(bc is CameoCharacter) {
			cameoCharacter = bc as CameoCharacter;
		}else {
			Debug.LogError("CameoSpawnNormalProjectile only works on CameoCharacter");
		}
	}

	public override bool CustomEntryCondition (MoveInfo move) {
		if(cameoCharacter && cameoCharacter.CapturedProjectileType == CameoCapturedProjectileType.none) {
			return true;
		}
		return false;
	}
}
