/*
 * Plain data for one battle report: both players, star names, status, type, time stamp, and read
 * and won flags.
 */
using System.Collections.Generic;

public class BattleReport
{
	public BattleReportPlayer attacker;
	public BattleReportPlayer defender;
	public int id;
	public bool isRead;
	public bool is_attack;
	public List<string> starsNames;
	public int status;
	public int timeStamp;
	public int type;
	public bool won;
}
