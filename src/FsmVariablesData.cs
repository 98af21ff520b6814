/*
 * Captures the bool, int, float and string variables of a PlayMaker FsmVariables set into four
 * public arrays, then writes those values back into a variables set later. SetValue fills the
 * arrays from a source, GetValue writes them back by matching each variable's Name, and Clone
 * builds a second snapshot with its own arrays. GetValue and Clone read the arrays, so they need
 * SetValue to have run with a non-null source first.
 */
using System;
using UnityEngine;

namespace Clock
{
	[Serializable]
	internal class FsmVariablesData : ICloneable
	{
		/// <summary>
		/// Passing null leaves all four arrays unset; Clone relies on this to get an empty instance
		/// that it then fills itself.
		/// </summary>
		public FsmVariablesData(HutongGames.PlayMaker.FsmVariables value)
		{
			this.SetValue(value);
		}

		public void SetValue(HutongGames.PlayMaker.FsmVariables value)
		{
            // A null source returns early, so any arrays from an earlier call stay as they were.
            if (value == null) return;

            // Each array is replaced with a new one sized to the source. A source with zero bools
            // gives an empty array, not null.
            this.boolVariables = new HutongGames.PlayMaker.FsmBool[value.BoolVariables.Length];
            for (int i = 0; i < value.BoolVariables.Length; i++)
            {
                // A new FsmBool is built from each source variable, so this array never shares
                // array storage with the source set.
                this.boolVariables[i] = new HutongGames.PlayMaker.FsmBool(value.BoolVariables[i]);
            }

            this.intVariables = new HutongGames.PlayMaker.FsmInt[value.IntVariables.Length];
            for (int j = 0; j < value.IntVariables.Length; j++)
            {
                this.intVariables[j] = new HutongGames.PlayMaker.FsmInt(value.IntVariables[j]);
            }

            this.floatVariables = new HutongGames.PlayMaker.FsmFloat[value.FloatVariables.Length];
            for (int k = 0; k < value.FloatVariables.Length; k++)
            {
                this.floatVariables[k] = new HutongGames.PlayMaker.FsmFloat(value.FloatVariables[k]);
            }

            this.stringVariables = new HutongGames.PlayMaker.FsmString[value.StringVariables.Length];
            for (int l = 0; l < value.StringVariables.Length; l++)
            {
                this.stringVariables[l] = new HutongGames.PlayMaker.FsmString(value.StringVariables[l]);
            }
		}

        /// <summary>
        /// Only the Value of each variable is written; nothing is added to or removed from the
        /// target set.
        /// </summary>
        public void GetValue(HutongGames.PlayMaker.FsmVariables variables)
        {
            if (variables == null) return;

            foreach (HutongGames.PlayMaker.FsmBool boolVariable in this.boolVariables)
            {
                // The match is by name. A captured variable whose name is missing from the target
                // is skipped, and target variables that were never captured keep their values.
                HutongGames.PlayMaker.FsmBool fsmBool = variables.FindFsmBool(boolVariable.Name);
                if (fsmBool != null)
                {
                    fsmBool.Value = boolVariable.Value;
                }
            }

            foreach (HutongGames.PlayMaker.FsmInt intVariable in this.intVariables)
            {
                HutongGames.PlayMaker.FsmInt fsmInt = variables.FindFsmInt(intVariable.Name);
                if (fsmInt != null)
                {
                    fsmInt.Value = intVariable.Value;
                }
            }

            foreach (HutongGames.PlayMaker.FsmFloat floatVariable in this.floatVariables)
            {
                HutongGames.PlayMaker.FsmFloat fsmFloat = variables.FindFsmFloat(floatVariable.Name);
                if (fsmFloat != null)
                {
                    fsmFloat.Value = floatVariable.Value;
                }
            }

            foreach (HutongGames.PlayMaker.FsmString stringVariable in this.stringVariables)
            {
                HutongGames.PlayMaker.FsmString fsmString = variables.FindFsmString(stringVariable.Name);
                if (fsmString != null)
                {
                    fsmString.Value = stringVariable.Value;
                }
            }
        }

		public object Clone()
		{
            // Starts from the null-argument constructor, so every array below is built here from
            // this instance's arrays rather than taken from a PlayMaker source.
            FsmVariablesData fsmVariablesData = new FsmVariablesData(null);

            fsmVariablesData.boolVariables = new HutongGames.PlayMaker.FsmBool[this.boolVariables.Length];
            for (int i = 0; i < this.boolVariables.Length; i++)
            {
                fsmVariablesData.boolVariables[i] = new HutongGames.PlayMaker.FsmBool(this.boolVariables[i]);
            }

            fsmVariablesData.intVariables = new HutongGames.PlayMaker.FsmInt[this.intVariables.Length];
            for (int j = 0; j < this.intVariables.Length; j++)
            {
                fsmVariablesData.intVariables[j] = new HutongGames.PlayMaker.FsmInt(this.intVariables[j]);
            }

            fsmVariablesData.floatVariables = new HutongGames.PlayMaker.FsmFloat[this.floatVariables.Length];
            for (int k = 0; k < this.floatVariables.Length; k++)
            {
                fsmVariablesData.floatVariables[k] = new HutongGames.PlayMaker.FsmFloat(this.floatVariables[k]);
            }

            fsmVariablesData.stringVariables = new HutongGames.PlayMaker.FsmString[this.stringVariables.Length];
            for (int l = 0; l < this.stringVariables.Length; l++)
            {
                fsmVariablesData.stringVariables[l] = new HutongGames.PlayMaker.FsmString(this.stringVariables[l]);
            }

            return fsmVariablesData;
		}

        /// <summary>
        /// Public and serializable with the class; these arrays stay null until SetValue gets a
        /// non-null source or Clone fills them.
        /// </summary>
        public HutongGames.PlayMaker.FsmBool[] boolVariables;

        public HutongGames.PlayMaker.FsmInt[] intVariables;

        public HutongGames.PlayMaker.FsmFloat[] floatVariables;

        public HutongGames.PlayMaker.FsmString[] stringVariables;
	}
}
