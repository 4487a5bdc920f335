// An object that takes the player camera away from the players and gives it back
public interface ILockCamera
{
}
