// Keys of the EventManager messages sent by the gameplay scripts
public enum GameEventList
{
    // a controller left or changed its ground: RegisterControllers listens to it
    ground = 10
}
