// How strongly an input is disabled: a read at a level is refused while the input is disabled above that level
public enum DisabledType
{
	none,
	low,
	high,
}
