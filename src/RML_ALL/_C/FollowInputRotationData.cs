/*
 * Settings chosen by flags; changeRot decides whether the handler's rotation follows input.
 */
using Magic;

public class FollowInputRotationData : GameData
{
    public bool instantMove = true;

    public float speed = 10f;

    public bool changeRot = true;
}
