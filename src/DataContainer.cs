/*
 * A serializable holder that carries PlayMaker FSM variables between scenes. The constructor takes
 * the bool, int, float and string arrays from an FsmVariables, and GetVariables builds a new
 * FsmVariables from them. Variables of other kinds are not carried.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Clock {
[System.Serializable]
// 在不同场景间传递 FsmVariables 的数据结构
public class DataContainer {
	public FsmBool[] boolData;
	public FsmInt[] intData;
	public FsmFloat[] floatData;
	public FsmString[] stringData;

	public DataContainer(FsmVariables variables) {
		boolData = variables.BoolVariables;
		intData = variables.IntVariables;
		floatData = variables.FloatVariables;
		stringData = variables.StringVariables;
	}

	public FsmVariables GetVariables() {
		FsmVariables variables = new FsmVariables();
		variables.BoolVariables = boolData;
		variables.IntVariables = intData;
		variables.FloatVariables = floatData;
		variables.StringVariables = stringData;
		return variables;
	}
}
}
