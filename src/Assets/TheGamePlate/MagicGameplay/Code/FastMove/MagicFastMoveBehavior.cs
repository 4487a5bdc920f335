// The game's fast move: started by the game's fast move input
public class MagicFastMoveBehavior : FastMoveBehavior
{
    public override int FastMoveInputID => MagicInputName.FastMove;

    public override int FastMoveHoldInputID => MagicInputName.FastMoveHold;
}
