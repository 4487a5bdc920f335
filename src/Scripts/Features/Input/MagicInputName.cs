// The game's input types: a Rewired action of the same name gives the type, its hold type is named with "Hold" after it (0 is no input)
public class MagicInputName : GameplayInputName
{
    public const int Horizontal = 1;
    public const int Vertical = 2;
    public const int Jump = 3;
    public const int JumpHold = 4;
    public const int Dash = 5;
    public const int FastMove = 6;
    public const int FastMoveHold = 7;
    public const int Skill = 8;
    public const int SkillHold = 9;
}
