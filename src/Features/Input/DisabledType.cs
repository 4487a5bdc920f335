// How strongly an input is disabled: a read at a level is refused while the input is disabled at that level or above
public enum DisabledType
{
	none,
	low,
	high,
}
