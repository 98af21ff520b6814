/// <summary>
/// Carries no data; its public constructor takes no arguments and does nothing.
/// </summary>
internal class EmptyMarker
{
    public EmptyMarker()
    {
    }
}
