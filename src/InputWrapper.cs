namespace Fitba
{
    /// <summary>
    /// Which side a controller has picked in team select; the values are those of GameManager.ControllerTeamArray.
    /// </summary>
    public enum TeamSide
    {
        Home = 0,
        Away = 1
    }

    /// <summary>
    /// Pad button masks for MenuScreen.RenderPrompts: each button's mask is the ePromptFlags bit of the prompt it draws.
    /// </summary>
    public static class InputWrapper
    {
        /// <summary>
        /// Each mask equals the ePromptFlags bit of the prompt it draws.
        /// </summary>
        public const int BUTTON_MASK_A = (int)MenuScreen.ePromptFlags.eSelectFlags;
        public const int BUTTON_MASK_B = (int)MenuScreen.ePromptFlags.eBackFlags;
        public const int BUTTON_MASK_X = (int)MenuScreen.ePromptFlags.eChangeFormation;
        public const int BUTTON_MASK_L = (int)MenuScreen.ePromptFlags.eChangeTeamFlags;
        public const int BUTTON_MASK_R = (int)MenuScreen.ePromptFlags.eChangeDivFlags;
        /// <summary>
        /// LEFT and RIGHT share one flag, so either button matches the team-select prompt.
        /// </summary>
        public const int BUTTON_MASK_LEFT = (int)MenuScreen.ePromptFlags.eSelectTeamFlags;
        public const int BUTTON_MASK_RIGHT = (int)MenuScreen.ePromptFlags.eSelectTeamFlags;
        public const int BUTTON_MASK_START = (int)MenuScreen.ePromptFlags.eInviteFlags;
        public const int BUTTON_MASK_LTRIGGER = (int)MenuScreen.ePromptFlags.eGrabFlags;
    }
}
