/*
 * Makes an object trail a target with lag and face right or left depending on where the target is,
 * hiding its mesh while the character object is inactive. Initialization detaches it from its
 * parent so that it moves in world space. It is destroyed instead when no GameplayController
 * exists. Update also destroys it once the character reference is gone.
 */
using UnityEngine;

public class RobotFollowTarget : MonoBehaviour {


    public Transform target;
    public GameObject drifterCharacter;
    public GameObject robotMeshParent;
    private Transform xForm;

    public float movementSpeed = 0.5f;
    public float rotateSpeed = 6f;
    public float targetZoffset = -0.6f;

    private Quaternion rightRotation = Quaternion.Euler(0, 112, 0);
    private Quaternion leftRotation = Quaternion.Euler(0, -158, 0);

    private bool wasActiveLastFrame = true;

    private bool initialized;

	void Awake()
	{
        Initilize();
    }

    private void Initilize()
    {
        if(initialized)
        {
            return;
        }

        if(GameplayController.Instance != null)
	    {
            xForm = transform;
            // Unparenting lets it lag behind the target rather than move rigidly with its former
            // parent.
            xForm.parent = null;
            xForm.rotation = Quaternion.Euler(0, 130, 0);
	    }
		else
		{
			Destroy(gameObject);
		}

        initialized = true;
    }

	// Update is called once per frame
	void Update ()
	{
	    if (drifterCharacter == null)
	    {
	        Destroy(gameObject);
	    }
		else if(GameplayController.Instance != null && drifterCharacter.activeInHierarchy)
		{
		    // On the first active frame after being hidden it snaps straight to the target and
		    // shows the mesh again.
		    if (wasActiveLastFrame == false)
		    {
		        xForm.position = target.position;
		        robotMeshParent.gameObject.SetActive(true);
		    }
		    else
		    {
		        // The lerp factor is deltaTime * movementSpeed: at 60 fps with speed 0.5 it closes
		        // about 0.8% of the gap each frame, aiming slightly off the target on z.
		        xForm.position = Vector3.Lerp(xForm.position, target.position + new Vector3(0, 0, targetZoffset), Time.deltaTime*movementSpeed);
		        Quaternion targetRotation = xForm.rotation;
                // More than one unit away (squared distance above 1), it faces toward the target;
                // when closer, it copies the character's facing.
                if ((target.position - xForm.position).sqrMagnitude > 1f)
                {
                    targetRotation = (target.position - xForm.position).x > 0 ? rightRotation : leftRotation;
                }
                else
                {
                    targetRotation = drifterCharacter.transform.forward.x >= 0 ? rightRotation : leftRotation;
                }
		        xForm.rotation = Quaternion.Slerp(xForm.rotation, targetRotation, Time.deltaTime*rotateSpeed);
            }
		    wasActiveLastFrame = true;
		}
        else
		{
            // The mesh is hidden only on the frame the character becomes inactive.
            if(wasActiveLastFrame)
            {
                robotMeshParent.gameObject.SetActive(false);
            }

		    wasActiveLastFrame = false;
		}
    }
}
