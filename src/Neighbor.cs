/// <summary>
/// One neighbour from the reply's neighbors list, kept in StaticData.Neighbors by id.
/// </summary>
public class Neighbor
{
	public int age;
	public string avatarLink;
	public int id;
	public int lockedUntil;
	public int nextAction;
	public string user;
}
