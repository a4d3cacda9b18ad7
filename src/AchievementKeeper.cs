/// <summary>
/// The player's progress on one achievement: the counted events, the grades reached and the grades
/// whose jewels were claimed (claimGrade never exceeds unlockGrade).
/// </summary>
[System.Serializable]
public class AchievementKeeper
{
    public int count = 0;
    public int unlockGrade = 0;
    public int claimGrade = 0;
}
