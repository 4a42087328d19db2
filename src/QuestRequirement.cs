/// <summary>
/// One requirement's progress, current out of total, with the text it shows.
/// </summary>
public class QuestRequirement
{
	public int current;
	public string text;
	public int total;
}
