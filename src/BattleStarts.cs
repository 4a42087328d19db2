/// <summary>
/// A star won during a battle replay, shown once when the replay reaches its time.
/// </summary>
public class BattleStarts
{
	/// <summary>
	/// Starts true: Battles shows the star and clears the flag.
	/// </summary>
	public bool active = true;
	public float time;
	public string type;
}
