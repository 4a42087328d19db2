/*
 * Machine event data: ids, rank, timing values, paid flag, and addons keyed by int that start as
 * an empty dictionary.
 */
using System.Collections.Generic;

public class MachineEvent
{
	public int eventHitPeriod;
	public int eventTime;
	public Dictionary<int, MachineEventAddon> eventAddons = new Dictionary<int, MachineEventAddon>();
	public int id;
	public int machine_id;
	public int machineEvent_id;
	public bool paid;
	public int rank;
}
