// A controller that holds references deep in its children
public interface IDeepReferencer
{
}

// A behavior found on a controller by an interface it implements
public interface IBehaviorInterface
{
}
