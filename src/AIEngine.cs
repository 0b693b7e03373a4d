/// <summary>
/// Two AI engine choices: RandomAI is 0 and FuzzyAI is 1.
/// </summary>
public enum AIEngine
{
    RandomAI,
    FuzzyAI
}
