using UnityEngine;
using HutongGames.PlayMaker;
using Clock.Actions;
using Xunit;
using Xunit.Abstractions;

namespace Clock.Tests.Jobs
{
    public class P1Scratch : SceneTest
    {
        readonly ITestOutputHelper o;
        public P1Scratch(ITestOutputHelper o) { this.o = o; }
        [Fact]
        public void Slope()
        {
            foreach (float a in new[] { 30f, 60f })
            {
                EngineLoop.Clear();
                var c = ControllerMoveTests.Player(0, 3);
                var circle = new GameObject("Hill");
                circle.transform.position = new Vector3(0, 0, 0);
                circle.AddComponent<CircleCollider2D>().radius = 1;
                c.transform.position = new Vector3(0.5f + Mathf.Sin(a * Mathf.Deg2Rad), 2, 0);
                Step();
                for (int i = 0; i < 40; i++)
                {
                    c.SimpleMove(Vector2.zero);
                    Step();
                    o.WriteLine(a + " " + c.transform.position.x + " " + c.transform.position.y + " " + c.isGrounded + " " + c.collisionFlags + " " + c.fallenSpeed);
                }
            }
        }
    }
}
