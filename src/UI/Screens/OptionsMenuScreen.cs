namespace Life_After_Death_Windows_Client.UI.Screens
{
    /// <summary>
    /// Options screen of the main menu; it has no options to set, and cancel closes it.
    /// </summary>
    class OptionsMenuScreen : MenuScreen
    {
        public OptionsMenuScreen()
            : base("Options", MenuScrollDirection.MenuScrollVertical)
        {
        }
    }
}
