/*
 * Moves this object to follow a target transform each LateUpdate, offset along z, and parks it at
 * a fixed position when no target is set.
 */
using UnityEngine;

public class BrawlerAudioListener : Singleton<BrawlerAudioListener>
{
	#region Variables
	//========================================================================================================
	//	PUBLIC - VARIABLES
	//========================================================================================================
	//PRIVATE & PROTECTED
	//========================================================================================================
	private Transform _xform;
	private Transform _target;
	#endregion


    #region Private & Protected Methods
    //========================================================================================================
    //	GENERIC
    //========================================================================================================
    // Use this for initialization
    protected override void Awake()
    {
        base.Awake();

		_xform = transform;
    }
	
	// Update is called once per frame
	private void LateUpdate ()
	{
		if (_target)
		{
			var newPos = _target.position;
			// Offset 10 units along z. LateUpdate runs after all Update calls, so the object uses
			// the target's final position for the frame.
			newPos.z += 10f;
			_xform.position = newPos;
		}
	}

    
    private void OnDrawGizmos()
    {
        // Draws a 0.5-radius wire sphere in the editor to show where the object is.
        Gizmos.DrawWireSphere(transform.position, 0.5f);
    }
    //----------
    #endregion
    
	
    #region Public Methods
    //========================================================================================================
    //	GENERIC
    //========================================================================================================
    public void SetTarget(Transform target)
	{
		// Clearing the target moves the object to (0, 1, -3). A destroyed target fails the Unity
		// null check, so following stops at the last position.
		_target = target;
		if (!_target)
		{
			_xform.position = new Vector3(0f, 1f, -3f);
		}
	}
	//----------
	#endregion
}
