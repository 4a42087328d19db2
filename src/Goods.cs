/// <summary>
/// Identifies a good by id, with its age and a display name.
/// </summary>
public class Goods
{
	public int age_id;
	public int good_id;
	public string name = string.Empty;
}
