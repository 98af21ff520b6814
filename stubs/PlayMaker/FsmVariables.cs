// Part of the small replacement for PlayMaker, written from the callers: an FSM's variables by type,
// and the global variables read from the project's ProjectSettings/Globals.txt (one line per
// variable, `<type> <name> = <value>`, type bool, int, float or string; no file, no globals).
using System;
using System.Globalization;
using System.IO;

namespace HutongGames.PlayMaker
{
    public class FsmVariables
    {
        static FsmVariables globals;

        public FsmVariables()
        {
            BoolVariables = new FsmBool[0];
            IntVariables = new FsmInt[0];
            FloatVariables = new FsmFloat[0];
            StringVariables = new FsmString[0];
            Vector2Variables = new FsmVector2[0];
            Vector3Variables = new FsmVector3[0];
            ColorVariables = new FsmColor[0];
            GameObjectVariables = new FsmGameObject[0];
            ObjectVariables = new FsmObject[0];
            TextureVariables = new FsmTexture[0];
        }

        public FsmBool[] BoolVariables { get; set; }
        public FsmInt[] IntVariables { get; set; }
        public FsmFloat[] FloatVariables { get; set; }
        public FsmString[] StringVariables { get; set; }
        public FsmVector2[] Vector2Variables { get; set; }
        public FsmVector3[] Vector3Variables { get; set; }
        public FsmColor[] ColorVariables { get; set; }
        public FsmGameObject[] GameObjectVariables { get; set; }
        public FsmObject[] ObjectVariables { get; set; }
        public FsmTexture[] TextureVariables { get; set; }

        /// <summary>
        /// Real PlayMaker takes its globals from the PlayMakerGlobals asset. Here they come from a
        /// text file that is read once, on first access, and cached in the static field, so later
        /// edits to the file are not seen.
        /// </summary>
        public static FsmVariables GlobalVariables
        {
            get
            {
                if (globals == null)
                    globals = LoadGlobals(Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "Globals.txt"));
                return globals;
            }
        }

        // Host API: adds a variable to the array of its type.
        public void Add(NamedVariable v)
        {
            if (v is FsmBool) BoolVariables = Append(BoolVariables, (FsmBool)v);
            else if (v is FsmInt) IntVariables = Append(IntVariables, (FsmInt)v);
            else if (v is FsmFloat) FloatVariables = Append(FloatVariables, (FsmFloat)v);
            else if (v is FsmString) StringVariables = Append(StringVariables, (FsmString)v);
            else if (v is FsmVector2) Vector2Variables = Append(Vector2Variables, (FsmVector2)v);
            else if (v is FsmVector3) Vector3Variables = Append(Vector3Variables, (FsmVector3)v);
            else if (v is FsmColor) ColorVariables = Append(ColorVariables, (FsmColor)v);
            else if (v is FsmGameObject) GameObjectVariables = Append(GameObjectVariables, (FsmGameObject)v);
            else if (v is FsmObject) ObjectVariables = Append(ObjectVariables, (FsmObject)v);
            else if (v is FsmTexture) TextureVariables = Append(TextureVariables, (FsmTexture)v);
        }

        static T[] Append<T>(T[] array, T v)
        {
            T[] result = new T[array.Length + 1];
            array.CopyTo(result, 0);
            result[array.Length] = v;
            return result;
        }

        public FsmBool FindFsmBool(string name) { return Find(BoolVariables, name); }
        public FsmInt FindFsmInt(string name) { return Find(IntVariables, name); }
        public FsmFloat FindFsmFloat(string name) { return Find(FloatVariables, name); }
        public FsmString FindFsmString(string name) { return Find(StringVariables, name); }
        public FsmBool GetFsmBool(string name) { return Find(BoolVariables, name); }

        static T Find<T>(T[] array, string name) where T : NamedVariable
        {
            foreach (T v in array)
            {
                if (v.Name == name)
                    return v;
            }
            return null;
        }

        // The variable of that name and exactly that type, or null.
        internal NamedVariable Find(string name, Type type)
        {
            NamedVariable[][] all = { BoolVariables, IntVariables, FloatVariables, StringVariables, Vector2Variables,
                Vector3Variables, ColorVariables, GameObjectVariables, ObjectVariables, TextureVariables };
            foreach (NamedVariable[] array in all)
            {
                NamedVariable v = Find(array, name);
                if (v != null && v.GetType() == type)
                    return v;
            }
            return null;
        }

        static FsmVariables LoadGlobals(string path)
        {
            FsmVariables vars = new FsmVariables();
            if (!File.Exists(path))
                return vars;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int space = line.IndexOf(' ');
                int eq = line.IndexOf('=');
                // Blank lines and lines starting with # are skipped, as is any line with no space
                // or with its first '=' before its first space. A line whose type word is not one
                // of the four cases is parsed but ignored. A bad value throws from bool.Parse,
                // int.Parse or float.Parse and stops the whole load.
                if (line.Length == 0 || line.StartsWith("#") || space < 0 || eq < space)
                    continue;
                string name = line.Substring(space + 1, eq - space - 1).Trim();
                string value = line.Substring(eq + 1).Trim();
                switch (line.Substring(0, space))
                {
                    case "bool":
                        vars.Add(new FsmBool(name) { Value = bool.Parse(value) });
                        break;
                    case "int":
                        vars.Add(new FsmInt(name) { Value = int.Parse(value, CultureInfo.InvariantCulture) });
                        break;
                    case "float":
                        vars.Add(new FsmFloat(name) { Value = float.Parse(value, CultureInfo.InvariantCulture) });
                        break;
                    case "string":
                        if (value.Length >= 2 && value.StartsWith("\"") && value.EndsWith("\""))
                            value = value.Substring(1, value.Length - 2);
                        vars.Add(new FsmString(name) { Value = value });
                        break;
                }
            }
            return vars;
        }
    }
}
