/*
 * Eight health grades, from Healthy (0) down to Dead (7).
 */
using UnityEngine;

public enum HealthStatus
{
    Healthy,
    Scratched,
    LightlyWounded,
    ModeratelyWounded,
    SeriouslyWounded,
    CriticallyWounded,
    AlmostDead,
    Dead
}
