using Rewired;

namespace Magic.UI
{
    // Which kind of device a player last used, to show the matching input icons
    public static class InputVisual
    {
        public static ControllerType GetLastActiveControllerType(Rewired.Player player)
        {
            Controller controller = player != null ? player.controllers.GetLastActiveController() : null;
            return controller != null ? controller.type : ControllerType.Keyboard;
        }
    }
}
