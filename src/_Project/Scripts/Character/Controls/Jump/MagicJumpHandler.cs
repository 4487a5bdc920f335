// The game's jump handler: its inputs are the game's input types, and nothing of the game gates its jumps
public class MagicJumpHandler : ClassicJumpHandler
{
    public override int JumpInputID => MagicInputName.Jump;
    public override int JumpHoldInputID => MagicInputName.JumpHold;
    public override int HorizontalInputId => MagicInputName.Horizontal;

    public override bool IsJumpAbilityAvailable()
    {
        return true;
    }

    public override bool IsDoubleJumpAbilityAvailable()
    {
        return true;
    }
}
