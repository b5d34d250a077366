namespace EF.Tools.TimeProvider
{
    /// <summary>
    /// Registered for the installer's services; none of them reads the time yet.
    /// </summary>
    public interface ITimeProvider
    {
    }

    public class CurrentTimeProvider : ITimeProvider
    {
    }
}
