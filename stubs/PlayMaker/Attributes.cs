// Part of the small replacement for PlayMaker, written from the callers: the editor attributes and
// enums the actions carry (only UIHint.Variable changes anything here: such a field left empty is None).
using System;

namespace HutongGames.PlayMaker
{
    public enum ActionCategory
    {
        Debug,
        GameObject,
        Level,
        Math
    }

    public enum UIHint
    {
        Variable,
        TextArea
    }

    public class ActionCategoryAttribute : Attribute
    {
        public ActionCategoryAttribute(string category) { Category = category; }
        public ActionCategoryAttribute(ActionCategory category) { Category = category.ToString(); }
        public string Category { get; private set; }
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string text) { Text = text; }
        public string Text { get; private set; }
    }

    public class UIHintAttribute : Attribute
    {
        public UIHintAttribute(UIHint hint) { Hint = hint; }
        public UIHint Hint { get; private set; }
    }

    public class RequiredFieldAttribute : Attribute
    {
    }

    public class CheckForComponentAttribute : Attribute
    {
        public CheckForComponentAttribute(params Type[] types) { Types = types; }
        public Type[] Types { get; private set; }
    }

    public class HasFloatSliderAttribute : Attribute
    {
        public HasFloatSliderAttribute(float min, float max) { Min = min; Max = max; }
        public float Min { get; private set; }
        public float Max { get; private set; }
    }

    public class ActionSectionAttribute : Attribute
    {
        public ActionSectionAttribute(string section) { Section = section; }
        public string Section { get; private set; }
    }

    public class ObjectTypeAttribute : Attribute
    {
        public ObjectTypeAttribute(Type type) { Type = type; }
        public Type Type { get; private set; }
    }

    public class CompoundArrayAttribute : Attribute
    {
        public CompoundArrayAttribute(string name, string firstName, string secondName)
        {
            Name = name;
            FirstName = firstName;
            SecondName = secondName;
        }

        public string Name { get; private set; }
        public string FirstName { get; private set; }
        public string SecondName { get; private set; }
    }
}
