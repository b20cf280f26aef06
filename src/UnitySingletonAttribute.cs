using System;

/// <summary>
/// Says how a UnitySingleton comes into being.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class UnitySingletonAttribute : Attribute
{
    public enum Type
    {
        AUTO_CREATE,
        AUTO_CREATE_NETWORKED,
        EXISTS_IN_SCENE
    }

    public Type type;

    public UnitySingletonAttribute(Type type)
    {
        this.type = type;
    }
}
