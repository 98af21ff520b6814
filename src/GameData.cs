using System;
using System.Collections.Generic;
using UnityEngine;
using HutongGames.PlayMaker;

namespace Clock
{
    /// <summary>
    /// Everything a save file holds: extra values by key, object snapshots by full name and the
    /// global FSM variables.
    /// </summary>
    [Serializable]
    public class GameData
    {
        Dictionary<string, string> extraData = new Dictionary<string, string>();
        Dictionary<string, GameObjectData> gameObjects = new Dictionary<string, GameObjectData>();
        FsmVariablesData globalVariables;

        public void SetExtraData(string key, string value)
        {
            extraData[key] = value;
        }

        /// <summary>
        /// Returns null for a key never set.
        /// </summary>
        public string GetExtraData(string key)
        {
            string value;
            extraData.TryGetValue(key, out value);
            return value;
        }

        public void SetGameObjectValue(GameObject gameObject)
        {
            gameObjects[GetFullName(gameObject)] = new GameObjectData(gameObject);
        }

        /// <summary>
        /// Does nothing when no snapshot is stored under the object's full name.
        /// </summary>
        public void GetGameObjectValue(GameObject gameObject)
        {
            GameObjectData data;
            if (gameObjects.TryGetValue(GetFullName(gameObject), out data))
            {
                data.GetValue(gameObject);
            }
        }

        public void SetGlobalVariable()
        {
            globalVariables = new FsmVariablesData(FsmVariables.GlobalVariables);
        }

        public void GetGlobalVariable()
        {
            if (globalVariables != null)
            {
                globalVariables.GetValue(FsmVariables.GlobalVariables);
            }
        }

        /// <summary>
        /// The object's path from its root, e.g. "Level/NPCs/Guard".
        /// </summary>
        public static string GetFullName(GameObject gameObject)
        {
            string fullName = gameObject.name;
            for (Transform parent = gameObject.transform.parent; parent != null; parent = parent.parent)
            {
                fullName = parent.name + "/" + fullName;
            }
            return fullName;
        }
    }
}
