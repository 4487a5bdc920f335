// TryGetSpecificBehavior as most callers write it, with an out argument
public static class MagicCustomControllerExtensions
{
    public static bool TryGetSpecificBehavior<T>(this MagicCustomController controller, out T magicBehavior) where T : MagicBehavior
    {
        // An out argument must be assigned before use, so it starts at null and the controller's
        // ref method begins with no behavior found.
        magicBehavior = null;
        return controller.TryGetSpecificBehavior(ref magicBehavior);
    }

    public static bool TryGetSpecificInterface<T>(this MagicCustomController controller, out T magicBehavior) where T : IBehaviorInterface
    {
        // T is only constrained to the interface, so default is null for a class and a zeroed
        // value for a struct.
        magicBehavior = default;
        return controller.TryGetSpecificInterface(ref magicBehavior);
    }
}
