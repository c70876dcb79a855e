/*
 * When triggered, uses reflection to set a public bool field on TutorialManager, found by name, to
 * the stored value.
 */
using System;
using System.Reflection;

public class Action_Set_Tutorial_Bool : EventCinematicAction
{
    private string fieldName;
    private bool value;

    public Action_Set_Tutorial_Bool(string fieldName, bool value)
    {
        this.fieldName = fieldName;
        this.value = value;
    }

    public override void Trigger()
    {
        Type type = typeof(TutorialManager);
        // Both instance and static public fields are searched; for a static field, SetValue
        // ignores the instance argument.
        FieldInfo field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);
        // An unknown name or a field that is not bool does nothing.
        if (field != null && field.FieldType == typeof(bool))
        {
            field.SetValue(TutorialManager.instance, value);
        }
    }

    public override EventAction Clone(RandomEvent myEvent)
    {
        Action_Set_Tutorial_Bool clone = new Action_Set_Tutorial_Bool(fieldName, value);
        clone.CloneFrom(this, myEvent);
        return clone;
    }
}
