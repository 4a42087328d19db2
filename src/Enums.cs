/// <summary>
/// Declares the game's plain enumerations: battle event kinds, battle participant types, gradient
/// direction and mode, inventory item kinds, screen modes, offense side, system message kinds,
/// territory kinds, and unit facing and state.
/// </summary>
public enum BattleEventTypes
{
	Condition,
	Damage,
	Move,
	Range,
	Target
}

/// <summary>
/// A battle participant's type as BattleReportPlayer.type holds it; -1 is barbarians.
/// </summary>
public enum BattleSide
{
	player,
	village,
	city,
	holy_city,
	camp,
	fort
}

public enum GradientDir
{
	Vertical,
	Horizontal,
	DiagonalLeftToRight,
	DiagonalRightToLeft
}

public enum GradientMode
{
	Global,
	Local
}

public enum InventoryItemTypes
{
	DiscoveryPoints,
	HealingTime,
	Expansion,
	Buildings,
	Shield
}

public enum Mode
{
	View,
	MoveBuilding,
	MoveDefense,
	MoveOffense,
	Neighbor,
	Battle
}

public enum OffenseSide
{
	Left,
	Right
}

public enum SystemMessageType
{
	/// <summary>
	/// Numbering starts at 1, so BlueprintEarned is 2 and System is 6; no member has the value 0.
	/// </summary>
	GemsPurchase = 1,
	BlueprintEarned,
	WonderContribution,
	KingdomKick,
	KingdomLeave,
	System
}

public enum TerritoryType
{
	Free,
	Expansion,
	Defense
}

public enum UnitSide
{
	FrontLeft,
	FrontRight,
	BackLeft,
	BackRight
}

public enum UnitState
{
	Idle,
	Walk,
	Dead,
	Hit
}
