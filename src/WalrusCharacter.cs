/*
 * Limits the walrus's recovery pillars between landings and counts consecutively built ice
 * platforms for an achievement. currentPillarsAllowed uses -1 to mean "not yet limited": the first
 * ConsumePillar loads the caller's maximum, and landing on ordinary ground or respawning restores
 * -1. consecutiveIcePlatforms grows with each IcePlatformBuilt call and drops to 0 on landing on a
 * new ground object that is neither an ice-block projectile nor an ice-slide surface.
 */
using UnityEngine;
using EnvironmentManagement.Traps;

public class WalrusCharacter : BrawlerCharacter
{
	private int currentPillarsAllowed;

	private int consecutiveIcePlatforms;

	public WalrusCharacter()
	{
	}

	public override void Initialize(Player p)
	{
		base.Initialize(p);
		ResetPillarsAllowed();
		ResetConsecutiveIcePlatfroms();
	}

	public override void DoUpdate(float deltaTime, bool inputFrame)
	{
		base.DoUpdate(deltaTime, inputFrame);
		// The check runs only on input frames, when no replay exists or it is recording, with a
		// streak running, and on a first grounded frame or a change of ground object.
		if (!inputFrame || (GameplayController.Instance.MatchReplay != null && !GameplayController.Instance.MatchReplay.IsRecording) || consecutiveIcePlatforms <= 0 || !Movement.State.IsGrounded || (!(Movement.State.GroundObject != Movement.State.LastGroundObject) && Movement.State.WasGroundedLastFrame))
		{
			return;
		}
		bool flag = false;
		if ((bool)_movementComponent.State.GroundObject.transform.parent)
		{
			IceBlocksProjectile component = _movementComponent.State.GroundObject.transform.parent.GetComponent<IceBlocksProjectile>();
			if ((bool)component)
			{
				flag = true;
			}
		}
		if (!flag && !Movement.State.GroundObject.GetComponent<FxActivatorIceSlide>())
		{
			consecutiveIcePlatforms = 0;
		}
	}

	public override void OnGrounded()
	{
		base.OnGrounded();
		// Landing resets the pillar limit unless the ground is a slide surface or a
		// projectile-spawned platform. Frankie checks the metal variants and the plain walrus
		// checks the ice ones.
		bool flag = true;
		if ((bool)_movementComponent.State.GroundObject)
		{
			if (this is WalrusFrankieCharacter)
			{
				FxActivatorMetalSlide component = _movementComponent.State.GroundObject.GetComponent<FxActivatorMetalSlide>();
				if ((bool)component)
				{
					flag = false;
				}
			}
			else
			{
				FxActivatorIceSlide component2 = _movementComponent.State.GroundObject.GetComponent<FxActivatorIceSlide>();
				if ((bool)component2)
				{
					flag = false;
				}
			}
			if (flag && (bool)_movementComponent.State.GroundObject.transform.parent)
			{
				if (this is WalrusFrankieCharacter)
				{
					SpawnPlatformProjectile component3 = _movementComponent.State.GroundObject.transform.parent.GetComponent<SpawnPlatformProjectile>();
					if ((bool)component3)
					{
						flag = false;
					}
				}
				else
				{
					IceBlocksProjectile component4 = _movementComponent.State.GroundObject.transform.parent.GetComponent<IceBlocksProjectile>();
					if ((bool)component4)
					{
						flag = false;
					}
				}
			}
		}
		if (flag)
		{
			ResetPillarsAllowed();
		}
	}

	public override bool RecoveryPossible()
	{
		// An active special singleton projectile with id 4 blocks recovery regardless of the
		// pillar count.
		if (activeSpecialSingletonProjectilesIDs.Contains(4))
		{
			return false;
		}
		if (currentPillarsAllowed <= -1)
		{
			return true;
		}
		return currentPillarsAllowed > 0;
	}

	public override void RespawnCharacter(Vector3 resetPosition, Quaternion resetRotation, bool useMeteor)
	{
		ResetPillarsAllowed();
		ResetConsecutiveIcePlatfroms();
		base.RespawnCharacter(resetPosition, resetRotation, useMeteor);
	}

	public void IcePlatformBuilt()
	{
		consecutiveIcePlatforms++;
		AchievementsManager.CheckWalrusIcePlatforms(consecutiveIcePlatforms, this);
	}

	private void ResetPillarsAllowed()
	{
		currentPillarsAllowed = -1;
	}

	private void ResetConsecutiveIcePlatfroms()
	{
		consecutiveIcePlatforms = 0;
	}

	public void ConsumePillar(int maxPillarsAllowed)
	{
		// For example, with a maximum of 3, the first call loads 3 and leaves 2. Two more calls
		// leave 0, and HasPillarsAvailable then returns false.
		if (currentPillarsAllowed < 0)
		{
			currentPillarsAllowed = maxPillarsAllowed;
		}
		currentPillarsAllowed--;
	}

	public bool HasPillarsAvailable()
	{
		if (currentPillarsAllowed != -1)
		{
			return currentPillarsAllowed > 0;
		}
		return true;
	}
}
