/*
 * Ties a ledge grab point to a damageable environment object. The ledge is registered once that
 * object initializes, or at once if it initializes on start, and is removed when its health
 * reaches zero or below. The init handler unsubscribes itself after its first call, and both
 * handlers are removed on destroy.
 */
using UnityEngine;

namespace EnvironmentManagement
{
    public class EnvDmrLedgeGrabAnchorPoint:LedgeGrabAnchorPoint
    {
        public EnvironmentDamageReceiver envDmr;
        public override void Initialize()
        {
            CalculatePoints();

            if (envDmr.initializeOnStart)
            {
                Activate();
            }
            else
            {
                envDmr.OnInitialized += OnEnvInitialized;
            }
            envDmr.OnHealthChanged += OnEnvHealthChanged;
        }

        void OnEnvInitialized(EnvironmentDamageReceiver obj)
        {
            Activate();
            envDmr.OnInitialized -= OnEnvInitialized;
        }

        void OnEnvHealthChanged(EnvironmentDamageReceiver arg1, float arg2)
        {
            if(arg2 <= 0)
            {
                Deactivate();
            }
        }

        void OnDestroy()
        {
            envDmr.OnHealthChanged -= OnEnvHealthChanged;
            envDmr.OnInitialized -= OnEnvInitialized;
        }
    }
}
