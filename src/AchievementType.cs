/// <summary>
/// The counted achievements. The names match the event names the board sends (the jelly colour,
/// the obstruction, the booster key) and the rows of the achievements window.
/// </summary>
public enum AchievementType
{
    red,
    crocodile,
    item_spoon,
    stars,
    facebook_login
}
