/*
 * Projectile kinds that can be recorded as captured. The list starts with none at value zero and
 * is wrapped in a region.
 */
#region Captured Projectiles
public enum CameoCapturedProjectileType
{
    none,
    SephiraSandSwarm,
    DruidSandSwarm,
    DemonSandSwarm,
    OlafIce,
    FeathersBomb,
    VoltSpike,
    CondorStickyBomb,
    CondorSideRocket,
    CondorBouncingGrenade,
    SenatorFireworks,
    YookaWater,
    DrifterLaser,
    MexBoomerangHat,
    MexCircularSaw,
    PostRatPoisonBall,
}
#endregion
