/*
 * Who drives a character: the local player, the AI, or Remote.
 */
#pragma warning disable 1591

public enum CharacterControllerType
{
    Player,
    AI,
    Remote,
}


#pragma warning restore 1591
