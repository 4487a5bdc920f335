// The axes a camera influence moves on
public enum AllMov
{
    x,
    y,
    both,
    None
}
