/// <summary>
/// The kinds of bonus a car can pick up on a track.
/// </summary>
public enum TBonus
{
}

/// <summary>
/// The kinds of level a track can be.
/// </summary>
public enum LevelType
{
}

/// <summary>
/// The locations the tracks stand in; Dragon is the default.
/// </summary>
public enum Location
{
	Dragon
}
