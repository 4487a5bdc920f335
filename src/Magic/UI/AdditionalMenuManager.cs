namespace Magic.UI
{
    // Opens and closes the menus added over the main ones, with a screen fade when asked
    public class AdditionalMenuManager : SingletonNoEdit<AdditionalMenuManager>
    {
        public void EnableAdditionalMenu(string menuName, bool enable, bool instant, int fadeIndex = -1)
        {
            if (enable)
            {
                UIModuleManager.singleton.DisplayModule(menuName, instant);
            }
            else
            {
                UIModuleManager.singleton.HideModule(menuName, instant);
            }
            if (fadeIndex >= 0)
            {
                FadeTransitionManager.singleton.DoFadeOutThenIn(0f, fadeIndex);
            }
        }
    }
}
