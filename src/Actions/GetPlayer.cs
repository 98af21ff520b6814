/*
 * On entering the state, stores the Player-tagged objects whose names contain Father and Daughter
 * into the two variables, then finishes at once.
 */
using HutongGames.PlayMaker;
using System;
using UnityEngine;

namespace Clock.Actions
{
    [ActionCategory("Clock")]
    public class GetPlayer : FsmStateAction
    {
        [UIHint(UIHint.Variable)]
        public FsmGameObject father;

        [UIHint(UIHint.Variable)]
        public FsmGameObject daughter;

        public override void OnEnter()
        {
            GameObject[] players = GameObject.FindGameObjectsWithTag("Player");

            foreach (GameObject aPlayer in players)
            {
                // A name with both words goes to father only; with several matches the last one
                // found wins, and with no match the variable keeps its old value.
                if (aPlayer.name.Contains("Father"))
                {
                    father.Value = aPlayer;
                }
                else if (aPlayer.name.Contains("Daughter"))
                {
                    daughter.Value = aPlayer;
                }
            }

            Finish();
        }
    }
}
