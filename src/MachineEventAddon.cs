/// <summary>
/// Addon of a machine event, with a from/to pair, a name and a type.
/// </summary>
public class MachineEventAddon
{
	public int id;
	public int machineEvent_id;
	public int from;
	public int to;
	public string name;
	public string type;
}
