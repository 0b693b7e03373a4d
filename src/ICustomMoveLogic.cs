using System.Collections.Generic;

/// <summary>
/// Implementations add per-move behaviour on top of the shared move logic.
/// </summary>
public interface ICustomMoveLogic 
{
    /// <summary>
    /// Called with the owning character before any other member.
    /// </summary>
    void Initialize(BrawlerCharacter bcc);

    /// <summary>
    /// This method is being called inside the logic as a condition to allow this move to be casted
    /// </summary>
    /// <param name="move">the move info that we are attempting to cast</param>
    /// <returns>true if successfully casted, false if failed</returns>
    bool CustomEntryCondition(MoveInfo move);

    /// <summary>
    /// Method is being called when we are casting a projectile using the "Projectile" action type
    /// </summary>
    ProjectileController CastProjectile(Projectile projectile, CurrentMoveInfo currentMove);

    /// <summary>
    /// Called when the move starts for priming the character with the proper move values
    /// </summary>
    void OnMoveStart(CurrentMoveInfo currentMove);

    /// <summary>
    /// Method executed before updating the current move
    /// </summary>
    void BeforeMoveUpdate(CurrentMoveInfo currentMove);

    /// <summary>
    /// Method executed after updating the current move
    /// </summary>
    void AfterMoveUpdate(CurrentMoveInfo currentMove);

    /// <summary>
    /// inputFrame reports whether this frame takes input.
    /// </summary>
    void UpdateEveryFrame(CurrentMoveInfo currentMove, bool inputFrame);

    /// <summary>
    /// Called when the move ends for clearing the character with move values
    /// </summary>
    void OnMoveEnd(MoveInfo oldMove, MoveInfo nextMove);
    /// <summary>
    /// Check if a move is lockable
    /// </summary>
    bool CustomMoveLinkCondition(CurrentMoveInfo currentMove, FrameLink frameLink);

    /// <summary>
    /// Method called when our move connected a hit on an opponent
    /// </summary>
    /// <param name="currentMove">The information about the move</param>
    /// <param name="hit">The exact hit in which the we connected</param>
    /// <param name="opponent">The brawler we conncted with</param>
    void OnMoveHitConfirm(CurrentMoveInfo currentMove, Hit hit, BrawlerCharacter opponent, MoveCollisionInfo collisionInfo);

    /// <summary>
    /// Adds the move's prefabs to cache so the pool can create them ahead of use.
    /// </summary>
    void AddPrefabsToObjectPool(MoveInfo move, List<ObjectPool.PrefabAndCount> cache);
}
