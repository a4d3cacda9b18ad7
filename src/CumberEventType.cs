/// <summary>
/// Obstacle events a level can run at the end of each turn.
/// </summary>
public enum CumberEventType
{
    event_lava,
    event_bag,
}
