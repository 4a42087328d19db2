/// <summary>
/// A plain data class of public fields only, with offense and defense stats each held as a
/// UnitInfo.
/// </summary>
public class Unit
{
	public bool attacks_air;
	public int building_id;
	public UnitInfo defense;
	public byte height;
	public string name;
	public UnitInfo offense;
	public sbyte offset_x;
	public sbyte offset_y;
	public int type;
	public byte width;
}
