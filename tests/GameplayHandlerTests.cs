/*
 * Checks that adding the gameplay settings' final render flag to a controller switches its
 * ControllerAnimation to the Final renderer, activating the final object and deactivating the
 * debug one, with both objects assigned before the controller is activated.
 */
using UnityEngine;
using Xunit;

public class GameplayHandlerTests : EngineTest
{
    [Fact]
    public void ARenderFlagFromTheGameplaySettingsSwitchesTheControllerRenderer()
    {
        Room.Managers();
        MagicGameplayHandler settings = Room.GameplaySettings();
        Room.Camera();
        MagicCustomController controller = Room.Controller("Enemy", "None", typeof(ControllerAnimation));
        ControllerAnimation animation = controller.GetComponentInChildren<ControllerAnimation>(true);
        animation.debugRenderer = new GameObject("Debug");
        animation.finalRenderer = new GameObject("Final");
        controller.gameObject.SetActive(true);

        controller.AddFlag(settings.finalRenderFlag);
        Assert.Equal(ControllerAnimation.RendererType.Final, animation.CurrentRendType);
        Assert.True(animation.finalRenderer.activeSelf);
        Assert.False(animation.debugRenderer.activeSelf);
    }
}
