/// <summary>
/// Declares the enumerations shared across the game: menu and option kinds, scene kinds, movement
/// states, target positions, room, trap, bullet and effect kinds, tilesets, songs, weapons, and
/// zoom and transition directions. None of them sets explicit values, so each member's integer
/// value is its position counting from zero.
/// </summary>
public enum MenuTypes
{
	Title,
	System,
	Option,
	Option_Values,
	Option_Perc
}

public enum SystemMenuTypes
{
	System,
	Options,
	Reset,
	Help
}

public enum OptionTypes
{
	SkipDiags
}

public enum BGTypes
{
	Dialogue,
	SystemMenu
}

public enum SceneType
{
	/// <summary>
	/// Being first, None is the value 0, which is also the default of an unset SceneType field.
	/// </summary>
	None,
	World,
	ScreenRefresh,
	Room,
	Title,
	Credits,
	FirstIntro,
	EndingIntro,
	EndingLab,
	EndCredits
}

public enum MoveAction
{
	StartFollow,
	Follow,
	Idle,
	Stop
}

public enum TargPos
{
	Left,
	Right,
	Underneath,
	Dead
}

public enum RoomTypes
{
	Regular,
	Shop,
	Curse,
	Test,
	Intro,
	Boss,
	Passage
}

public enum TrapTypes
{
	Arrow,
	Curse,
	Garden,
	Forge,
	Platform,
	Cellars,
	Magic
}

public enum BulletTypes
{
	/// <summary>
	/// The trailing comments record each member's implicit value and must be updated if members are
	/// inserted or reordered.
	/// </summary>
	ArrowNormal,     // 0
	ArrowSlow,       // 1
	ArrowFast,       // 2
	LevelKey,        // 3
	Coin,            // 4
	Gem,             // 5
	CurseBolt,       // 6
	CurseBoltSlow,   // 7
	ArrowFlail,      // 8
	ArrowSmallFlail, // 9
	FruitNormal,     // 10
	FruitSeeds90,    // 11
	FruitSeeds45,    // 12
	Thorns,          // 13
	ArrowFire,       // 14
	ArrowStake,      // 15
	ArrowRottenStake,// 16
	MagicArrow,      // 17
	MagicSphere,     // 18
	DeathRay,        // 19
	HomingPrism,     // 20
	FruitHeavy       // 21
}

public enum FreeBulletTypes
{
	Seed,
	MagicSphereZap
}

public enum EffectTypes
{
	/// <summary>
	/// None is 0 and so the default of an unset EffectTypes field.
	/// </summary>
	None,
	CurseBolt,
	CurseBoltSlow,
	MagicArrow,
	MagicSphere,
	DeathRay,
	HomingPrism,
	Spooky
}
public enum ActionType
{
    TeaBag,
    BunnyHop
}
public enum SlotIconType
{
    EquipIcon,
    FirstDigit,
    SecondDigit
}

public enum Tilesets
{
	/// <summary>
	/// Tilesets, BackwallTileset and BlockTileset share names but not values: Forge is 2 here, 7 in
	/// BackwallTileset and 5 in BlockTileset, so casting between them by number does not match
	/// names.
	/// </summary>
	Castle,
	Garden,
	Forge,
	Cellars,
	Palace
}

public enum BackwallTileset
{
	Castle,
	Curse,
	Garden,
	GardenBrokenLeft,
	GardenBrokenRight,
	GardenHollowDark,
	GardenHollowLight,
	Forge,
	Cellars,
	Palace,
	GardenWaterUpper,
	GardenWaterLower,
	GardenBrokenLeftTop,
	GardenBrokenRightTop,
	CursedPalace
}

public enum BlockTileset
{
	Castle,
	Curse,
	GardenFloor,
	GardenBushH,
	GardenBushV,
	Forge,
	Cellars,
	Palace,
	GardenWater,
	GardenDirt
}

public enum Songs
{
	Title,
	Overworld,
	Boss,
	Intro,
	Cellars,
	Castle,
	Garden,
	Forge,
	Forge_Lava,
	Palace,
	Curse
}

public enum WeaponType
{
	Broadsword,
	Morningstar
}

public enum ZoomType
{
	Grow,
	Shrink
}
public enum TransitionType
{
	Left,
	Right,
	Up,
	Down
}
