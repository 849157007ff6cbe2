namespace NothingEngine.Managers
{
    /// <summary>
    /// A sky dome kept by the SkyDomeManager.
    /// </summary>
    public class SkyDome
    {
    }
}
