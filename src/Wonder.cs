/// <summary>
/// Wonder record with id, name, level, points, blueprint count, age, and byte-sized width and
/// height.
/// </summary>
public class Wonder
{
	public byte age_id = 1;
	public int blueprints_count;
	public byte height;
	public int id;
	public string name;
	public int level;
	public int points;
	public byte width;
}
