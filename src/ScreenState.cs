/*
 * Names the four states a screen can be in, including transitions on and off.
 */
namespace Life_After_Death_Windows_Client
{
    ///<summary>
    /// Screen States
    ///</summary>
    public enum ScreenState
    {
        TransitionOn,
        Active,
        TransitionOff,
        Hidden,
    }   
}
