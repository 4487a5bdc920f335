// An animator other than Unity's that a ControllerAnimation drives (Spine)
public interface ICustomAnimator
{
}
