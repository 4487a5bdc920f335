// The game's input buffer: the framework's buffer as it stands (the jump handler presses its jump inputs into it)
public class MagicInputBuffer : InputBuffer
{
}
