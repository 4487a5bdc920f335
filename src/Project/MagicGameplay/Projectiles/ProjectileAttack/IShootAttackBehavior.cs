/// <summary>
/// An empty marker interface, so implementing it only tags a type for type checks.
/// </summary>
public interface IShootAttackBehavior
{
}
