/// <summary>
/// Adds a damage modifier value to the DamageReceiver of the caller's controller, or removes one
/// from it. once is passed only when adding, and all only when removing. Callers that are not a
/// MagicBehavior, or whose controller has no DamageReceiver, are ignored.
/// </summary>
public  class AddRemoveDamageModifierAction : GameAction
{
    public enum Type
    {
        Add,
        Remove,
    }

    public Type type;

    public float value;

    public bool once;

    public bool all;

    public override void Action(UnityEngine.MonoBehaviour actionCaller)
    {
        var mB = actionCaller as MagicBehavior;
        if (mB != null)
        {
            if (mB.controller.TryGetSpecificBehavior(out DamageReceiver dR))
            {
                switch (type)
                {
                    case Type.Remove:
                        dR.RemoveDamageModifier(value, all);
                        break;

                    case Type.Add:
                    default:
                        dR.AddDamageModifier(value, once);
                        break;
                }
            }
        }
    }

}
