/*
 * Adds the target object to the gameplay camera's targets, or removes it, with the given fade
 * time, and completes within OnEnter.
 */
using Com.LuisPedroFonseca.ProCamera2D;

namespace HutongGames.PlayMaker.Actions
{
    public class AddCameraTarget : FsmStateAction
    {
        [RequiredField]
        public FsmGameObject target;
        [Tooltip("Camera influence fade in/out time")]
        public FsmFloat fadeTime;
        [RequiredField]
        public FsmBool add;
        
        public override void OnEnter()
        {
            if( add.Value )
            {
                GameplayController.Instance.ProCameraController.AddCameraTarget( null, target.Value.transform, 1, 1,
                    fadeTime.Value );
            }
            else
            {
                GameplayController.Instance.ProCameraController.RemoveCameraTarget( target.Value.transform,
                    fadeTime.Value );
            }
            Finish();
        }
    }
}
