/// <summary>
/// Plain data for one country: id, code, name and flag URL.
/// </summary>
public class Country
{
	public string code;
	public string flagUrl;
	public int id;
	public string name;
}
