/*
 * A three-value side enum whose zero default, None, means neither side.
 */
namespace Clock
{
    public enum CollisionFlagSidesDirection
    {
        None,
        Left,
        Right
    }
}
