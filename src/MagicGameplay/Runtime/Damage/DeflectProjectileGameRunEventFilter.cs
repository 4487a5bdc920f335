/*
 * Filter that accepts only DeflectProjectileGameRunEvent instances, including subclasses because
 * of the is check, and reports that type as its event type.
 */
using System;
using Magic.Gameplay.GameRunEvents;

public class DeflectProjectileGameRunEventFilter : GameRunEventFilterData
{
    protected override Type EventType
    {
        get { return typeof(DeflectProjectileGameRunEvent); }
    }

    public override bool IsEventValid(GameRunEvent evt)
    {
        if (evt is DeflectProjectileGameRunEvent)
        {
            return true;
        }

        return false;
    }
}
