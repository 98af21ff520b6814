/*
 * Two option enums: one picks the owner or a given game object, the other picks among four event
 * targets.
 */
using HutongGames.PlayMaker;


namespace HutongGames.PlayMaker.Ecosystem.Utils
{
    public enum OwnerSelectionOptions
    {
        Owner,
        SpecifyGameObject
    }

    public enum ProxyEventTarget
    {
        Owner,
        GameObject,
        BroadCastAll,
        FsmComponent
    }
}
