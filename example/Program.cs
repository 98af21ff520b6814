/*
 * Builds a small level by hand: ground and wall colliders, a player whose FSM walks it right, an
 * NPC whose counter object runs a talk state, and a camera that follows the player. It then steps
 * the engine 181 times at 1/60 s. On every fifteenth frame it prints the player's position and
 * grounding, the NPC bubble's text and alpha, and the camera position.
 */
using System;
using UnityEngine;
using HutongGames.PlayMaker;
using Clock;
using Clock.Actions;

// The start: does the host's part for a small level (what a scene would hold), then steps frames
// and prints what the game's own classes compute.
public static class Program
{
    static GameObject Box(string name, Vector3 position, Vector2 size)
    {
        var go = new GameObject(name);
        go.transform.position = position;
        go.AddComponent<BoxCollider2D>().size = size;
        return go;
    }

    public static void Main()
    {
        // A centre of -0.5 and a height of 1 put the ground's top surface at y 0, spanning x -10
        // to 10.
        Box("Ground", new Vector3(0, -0.5f, 0), new Vector2(20, 1));
        // The wall covers x 3.5 to 4.5 and y 0 to 3, so it stands on the ground in the walking
        // player's path.
        Box("Wall", new Vector3(4, 1.5f, 0), new Vector2(1, 3));

        // The player walks right, falling under gravity, with NewController2dSimpleMove.
        var player = new GameObject("Player");
        player.transform.position = new Vector3(-2, 2, 0);
        player.AddComponent<CharacterController2DNew>();
        var walk = player.AddComponent<PlayMakerFSM>().AddState("Walk").AddAction<NewController2dSimpleMove>();
        walk.speed = new Vector2(2, 0);

        // The NPC's default phase runs a talk state.
        var npc = new GameObject("NPC");
        npc.transform.position = new Vector3(1, 0.5f, 0);
        var npcFsm = npc.AddComponent<PlayMakerFSM>();
        var talk = npcFsm.AddState("Talk").AddAction<NPCTalk>();
        talk.talkContent = "Hello, stranger.";
        talk.talkTime = 1.5f;
        talk.fadingTime = 0.3f;
        talk.blankTimeAfterEnd = 0.5f;
        var counter = npc.AddComponent<CounterObject>();
        counter.prestoreData = new[] { new CounterPhase { name = "Default", stateNames = new[] { "Talk" }, statePeriods = new[] { 1f } } };
        counter.defaultPhaseIndex = 0;

        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.transform.position = new Vector3(0, 1, -10);
        camera.AddComponent<Camera>();
        var follow = camera.AddComponent<CameraFollow>();
        follow.target = player;
        follow.mode = CameraFollow.CameraFollowMode.Normal;

        TalkBubble bubble = null;
        for (int frame = 0; frame <= 180; frame++)
        {
            EngineLoop.Step(1 / 60f);
            // Prints frames 0, 15, …, 180: thirteen lines over three seconds of steps.
            if (frame % 15 != 0) continue;
            // The bubble is fetched once and then kept; NPCTalkProxy creates it in its Awake.
            bubble = bubble ?? npc.GetComponent<NPCTalkProxy>().talkBubble;
            var c = player.GetComponent<CharacterController2DNew>();
            Console.WriteLine("frame {0,3}: player {1} grounded {2,-5} | bubble \"{3}\" alpha {4:0.00} | camera {5}",
                frame, player.transform.position, c.isGrounded, bubble.text.text, bubble.alpha, camera.transform.position);
        }
    }
}
