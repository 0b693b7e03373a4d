/*
 * Sets each listed behaviour's enabled state on Awake from its activeOnPC flag.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlatformBasedActivateBehaviours : MonoBehaviour
{
    [System.Serializable]
    public class PlatformBehaviourDeactivationSettings
    {
        public MonoBehaviour MB;
        public bool activeOnPC;
        public bool activeOnXbox;
        public bool activeOnPS4;
        public bool activeOnSwitch;
    }

    public List<PlatformBehaviourDeactivationSettings> BehavioursList = new List<PlatformBehaviourDeactivationSettings>();

    /// <summary>
    /// Remove and AddNew edit the list; Remove throws for an index outside it.
    /// </summary>
    void Remove (int index)
    {
        BehavioursList.RemoveAt (index);
    }

    void AddNew ()
    {
        BehavioursList.Add(new PlatformBehaviourDeactivationSettings());
    }

    void Awake ()
    {
        foreach (var platformBehaviourSettings in BehavioursList)
        {
             // Every entry needs MB assigned, since it is used without a null check.
             platformBehaviourSettings.MB.enabled = platformBehaviourSettings.activeOnPC;
        }
    }
}
