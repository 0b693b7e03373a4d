/*
 * Editor-creatable asset that bundles gameplay tuning: game speed, fade time, gravity, layer masks
 * for ground and several platform kinds, prefabs, and nested option groups for input, physics, AI,
 * camera, rage, bounce, combos, hits, replays and rumble. Everything but the two lock flags at the
 * end is a serialized field stored in the asset.
 */
using UnityEngine;
using System;

[Serializable]
[CreateAssetMenu]
public class GameplayInfo : ScriptableObject
{
    #region Settings Saved
    public UIOptionsGameplay uiOptions = new UIOptionsGameplay();

    public ExecutionBufferType executionBufferType;

    public bool warmupShaders;

    public LayerMask groundLayerMask;
    public LayerMask oneWayPlatformMask;
    public LayerMask trueOneWayPlatformMask;
    public LayerMask threeWayPlatformMask;

    public RadarDot radarPrefab;
    public PlayerIndexUI playerIndexUIPrefab;

    public float gameSpeed = 1;

    public float gameplayFadeTime = 0.3f;

    public float zoomOutTriggervalue = 20;

    public float idleThreasholdShowPlayerIndexUI = 0.5f;
    public bool enableDuringGameplay;

    public float gravity = 0.37f;

    public bool detect3D_Hits;

    #region Gameplay Core Data
    public InputOptions inputOptions = new InputOptions();

    public PhysicsOptions physicsOptions;

    public AIOptions aiOptions = new AIOptions();

    public CameraOptions cameraOptions = new CameraOptions();

    public RageOptions rageOptions = new RageOptions();

    public BounceOptions bounceOptions;

    public ComboOptions comboOptions;
    public HitOptions hitOptions;

    public FxMaterials fxMaterials;
    public ReplayOptions replayOptions;
    public RumbleOptions rumbleOptions;

    public float respawnInvincibility = 1;

    /// <summary>
    /// One meteor spawn setting for each of the player slots P1 to P4.
    /// </summary>
    public SpawnMeteor spawnMeteorP1;
    public SpawnMeteor spawnMeteorP2;
    public SpawnMeteor spawnMeteorP3;
    public SpawnMeteor spawnMeteorP4;
    #endregion
    #endregion

    #region Runtime Data
    /// <summary>
    /// These are auto-properties rather than fields, so Unity does not serialize them and they are
    /// never saved with the asset.
    /// </summary>
    public bool lockInputs { get; set; }
    public bool lockMovements { get; set; }
    #endregion
}
