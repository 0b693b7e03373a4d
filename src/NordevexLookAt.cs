/*
 * Turns this object to face a target transform, once per frame or physics step. updateMode picks
 * which single Unity callback (Update, LateUpdate or FixedUpdate) does the turning. The transform
 * is cached and fetched again lazily when needed.
 */
using UnityEngine;

[RequireComponent(typeof(Transform))]
public class NordevexLookAt : MonoBehaviour
{
    public Transform target;
    public NordevexUpdateMode updateMode;

    private Transform _xform;

    public Transform xForm
    {
        get
        {
            // Unity's overloaded boolean check treats an unassigned cache as false, so the getter
            // works even before Awake, for example from the context menu in edit mode.
            if (!_xform)
            {
                _xform = transform;
            }
            return _xform;
        }
    }

    void Awake() {
        _xform = transform;
    }

    void Update()
    {
        if (updateMode == NordevexUpdateMode.Update) {
            LookAtTarget();     
        }
    }

    void LateUpdate()
    {
        if (updateMode == NordevexUpdateMode.LateUpdate) {
            LookAtTarget();     
        }
    }

    void FixedUpdate()
    {
        if (updateMode == NordevexUpdateMode.FixedUpdate) {
            LookAtTarget();     
        }
    }

    [ContextMenu("Look at Target")]
    void LookAtTarget()
    {
        // Without a target, the rotation is left unchanged.
        if (!target) {
            return;
        }
        xForm.LookAt(target);
    }
}
