/// <summary>
/// Pairs an id and a rank with the MachineEvent it refers to.
/// </summary>
public class EventMachine
{
	public int id;
	public MachineEvent MachineEvent;
	public int rank;
}
