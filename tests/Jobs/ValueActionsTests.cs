using UnityEngine;
using HutongGames.PlayMaker;
using Clock.Actions;
using Xunit;

namespace Clock.Tests.Jobs
{
    public class ValueActionsTests : SceneTest
    {
        [Fact]
        public void Vector2MultiplyXYStoresTheScaledVector()
        {
            var go = new GameObject("Holder");
            var action = AddActionFsm<Vector2MultiplyXY>(go, out PlayMakerFSM fsm);
            fsm.FsmVariables.Add(new FsmVector2("v") { Value = new Vector2(2, 3) });
            action.vector2Variable = new FsmVector2 { UseVariable = true, Name = "v" };
            action.multiplyX = 0.5f;
            action.multiplyY = -1f;
            Step();
            Assert.Equal(new Vector2(1, -3), action.vector2Variable.Value);
        }
    }
}
