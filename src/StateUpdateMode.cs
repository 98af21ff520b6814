/// <summary>
/// Four update timing choices, with Update as the zero default.
/// </summary>
public enum StateUpdateMode
{
    Update,
    FixedUpdate,
    EndOfFrameUpdate,
    CustomUpdate
}
