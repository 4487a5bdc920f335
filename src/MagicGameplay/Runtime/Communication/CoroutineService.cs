/// <summary>
/// Empty SingletonMagic subclass; all of its behaviour comes from its base.
/// </summary>
public class CoroutineHandler : SingletonMagic<CoroutineHandler>
{
}
