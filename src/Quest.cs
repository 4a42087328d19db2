/*
 * A quest as StaticData.ParseQuest builds it. Requirements and rewards come out empty, not null,
 * when the reply omits them.
 */
using System.Collections.Generic;

public class Quest
{
	public int category;
	public int created_at;
	public string description;
	public int elapses_at;
	public bool is_completed;
	public bool is_daily;
	public bool is_normal_time_limited;
	public bool is_reward_claimed;
	public bool is_shown;
	public bool is_skippable;
	public int quest_id;
	public List<QuestRequirement> requirements;
	public List<GameResources> rewards;
	public string title;
}
