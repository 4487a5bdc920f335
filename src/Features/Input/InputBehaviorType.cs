// Which moment of a button press is asked for
public enum InputBehaviorType
{
	Down,
	Hold,
	Release,
	LongPress,
	ShortPress,
}
