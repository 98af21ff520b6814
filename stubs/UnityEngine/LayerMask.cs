// Stand-in for UnityEngine's LayerMask: a bit mask with implicit int conversions; layer names come
// from the project's ProjectSettings/Layers.txt ("<index> <name>" per line).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public struct LayerMask
    {
        static Dictionary<int, string> names;
        int m_Mask;

        public int value { get { return m_Mask; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

        static Dictionary<int, string> Names()
        {
            if (names != null) return names;
            names = new Dictionary<int, string>();
            string path = Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "Layers.txt");
            // Without Layers.txt every name gives -1, even Default, which is 0 in Unity.
            if (!File.Exists(path)) return names;
            foreach (string line in File.ReadAllLines(path))
            {
                string s = line.Trim();
                int space = s.IndexOf(' ');
                int index;
                if (space > 0 && int.TryParse(s.Substring(0, space), out index)) names[index] = s.Substring(space + 1).Trim();
            }
            return names;
        }

        public static int NameToLayer(string layerName)
        {
            foreach (KeyValuePair<int, string> pair in Names())
                if (pair.Value == layerName) return pair.Key;
            return -1;
        }
    }
}
