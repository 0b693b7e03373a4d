/*
 * Holds one animation's clip, hash, speed and wrap mode together with its playback counters,
 * filled from either a basic move or a move. Each reset clears the counters first and nulls the
 * other source reference, so after a reset at most one of basicMove and move is set. secondsTotal
 * is then taken from the chosen clip's length.
 */
using UnityEngine;

[System.Serializable]
public class AnimationData
{
	[HideInInspector] public BasicMoveInfo basicMove;
	[HideInInspector] public MoveInfo move;
	
	public AnimationClip clip;

	public int clipHash;
	
	public AnimationWrapMode wrapMode;

	[HideInInspector] public int timesPlayed;
	[HideInInspector] public float secondsPlayed;

	[HideInInspector] public float secondsTotal;
	[HideInInspector] public float normalizedTime;
	[HideInInspector] public int currentFrame;
	[HideInInspector] public int totalFrames;

	public float speed = 1.0f;

	public void ResetValues()
	{
		currentFrame = 0;
		timesPlayed = 0;
		secondsPlayed = 0.0f;
		normalizedTime = 0.0f;
	}

	public void ResetFromBasicMove(BasicMoveInfo basicMove, int animationIndex = 1)
	{
		ResetValues();

		this.basicMove = basicMove;
		move = null;

		// For a blend tree the first clip and hash are used at speed 1, whatever animationIndex
		// is.
		if (basicMove.IsBlendTree)
		{
			clip = basicMove.clip1;
			speed = 1.0f;
			clipHash = basicMove.hash1;
		}
		else
		{
			// Index 2, 3 or 4 selects that clip, speed and hash. Any other value, including the
			// default 1 or 0, falls back to the first clip.
			switch (animationIndex)
			{
				case 2:
					clip = basicMove.clip2;
					speed = basicMove.clip2Speed;
					clipHash = basicMove.hash2;
					break;
				case 3:
					clip = basicMove.clip3;
					speed = basicMove.clip3Speed;
					clipHash = basicMove.hash3;
					break;
				case 4:
					clip = basicMove.clip4;
					speed = basicMove.clip4Speed;
					clipHash = basicMove.hash4;
					break;
				default:
					clip = basicMove.clip1;
					speed = basicMove.clip1Speed;
					clipHash = basicMove.hash1;
					break;
			}
		}

		wrapMode = basicMove.wrapMode;
		// This sets the wrap mode on the clip object itself, not only in this record.
		clip.wrapMode = (WrapMode)basicMove.wrapMode;
		
		secondsTotal = clip.length;
	}

	public void ResetFromMove(MoveInfo move)
	{
		ResetValues();

		basicMove = null;
		this.move = move;

		// Only these two animation types are handled. For any other type, clip and speed keep
		// their previous values.
		switch (move.animationType)
		{
			case MoveAnimationType.Animation:
				clip = move.animationClip;
				speed = move.animationSpeed;
				break;
			case MoveAnimationType.BlendTree1D:
				clip = move.blendAnimations[0].clip;
				speed = 1.0f;
				break;
		}

		// The hash is read from the move whatever the animation type. A value of zero means it was
		// never set; this is logged but does not stop the reset.
		clipHash = move.animationHash;

		if (clipHash == 0)
		{
			Debug.LogError("Move " + move.name + " doesn't have animationHash set! Bake AnimationController!");
		}
		
		wrapMode = move.wrapMode;
		clip.wrapMode = (WrapMode)move.wrapMode;
		
		secondsTotal = clip.length;
	}

	public override string ToString()
	{
		if (basicMove != null)
		{
			return basicMove.reference.ToString();
		}

		if (move != null)
		{
			return move.moveName;
		}

		return base.ToString();
	}

	public bool IsBlendTree
	{
		get
		{
			if (basicMove != null)
			{
				if (basicMove.IsBlendTree)
				{
					return true;
				}
			}

			if (move && move.animationType == MoveAnimationType.BlendTree1D)
			{
				return true;
			}
			
			return false;
		}
	}
}
