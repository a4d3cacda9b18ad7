/// <summary>
/// One grade of an achievement: the count that reaches it, its text and the jewels it gives.
/// </summary>
[System.Serializable]
public class Achievement
{
    public int countToUnlock;
    public string Message;
    public int Jewels;

    public Achievement(int countToUnlock, string message, int jewels)
    {
        this.countToUnlock = countToUnlock;
        this.Message = message;
        this.Jewels = jewels;
    }
}
