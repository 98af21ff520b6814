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
        public ActionCategoryAttribute(string category) { }
        public ActionCategoryAttribute(ActionCategory category) { }
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string text) { }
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
        public CheckForComponentAttribute(params Type[] types) { }
    }

    public class HasFloatSliderAttribute : Attribute
    {
        public HasFloatSliderAttribute(float min, float max) { }
    }

    public class ActionSectionAttribute : Attribute
    {
        public ActionSectionAttribute(string section) { }
    }

    public class ObjectTypeAttribute : Attribute
    {
        public ObjectTypeAttribute(Type type) { }
    }

    public class CompoundArrayAttribute : Attribute
    {
        public CompoundArrayAttribute(string name, string firstName, string secondName) { }
    }
}
