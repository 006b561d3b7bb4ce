/*
 * Declares PropertyAttribute types that mark serialized fields for conditional, read-only or
 * layer-picker display in the Unity inspector. They carry only data: the name of the field to test
 * and, for the bool variants, a hide flag, or for the enum and string variants, the value or
 * values to match. None of them evaluates its own condition.
 */
using System;
using UnityEngine;

/// <summary>
/// BOOLS
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Property | System.AttributeTargets.Class | System.AttributeTargets.Struct, Inherited = true)]
public class ShowIfBoolAttribute : PropertyAttribute
{
    /// <summary>
    /// The name of the other serialized field whose value decides whether this field is shown.
    /// </summary>
    public string ConditionalSourceField = "";
    public bool HideInInspector = false;

    /// <summary>
    /// The one-argument form sets HideInInspector to true, overriding the false initializer; only
    /// the two-argument form can leave it false.
    /// </summary>
    public ShowIfBoolAttribute(string conditionalSourceField)
    {
        this.ConditionalSourceField = conditionalSourceField;
        this.HideInInspector = true;
    }

    public ShowIfBoolAttribute(string conditionalSourceField, bool hideInInspector)
    {
        this.ConditionalSourceField = conditionalSourceField;
        this.HideInInspector = hideInInspector;
    }
}

[System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Property | System.AttributeTargets.Class | System.AttributeTargets.Struct, Inherited = true)]
public class HideIfBoolAttribute : PropertyAttribute
{
    public string ConditionalSourceField = "";
    public bool HideInInspector = false;

    /// <summary>
    /// As with ShowIfBool, omitting the second argument makes HideInInspector true.
    /// </summary>
    public HideIfBoolAttribute(string conditionalSourceField)
    {
        this.ConditionalSourceField = conditionalSourceField;
        this.HideInInspector = true;
    }

    public HideIfBoolAttribute(string conditionalSourceField, bool hideInInspector)
    {
        this.ConditionalSourceField = conditionalSourceField;
        this.HideInInspector = hideInInspector;
    }
}

/// <summary>
/// Enums
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Property | System.AttributeTargets.Class | System.AttributeTargets.Struct, Inherited = true)]
public class ShowIfEnumAttribute : PropertyAttribute
{
    public string ConditionalSourceField = "";
    /// <summary>
    /// Because of params, any number of enum value names can be given, including none, which leaves
    /// an empty array.
    /// </summary>
    public string[] targetValues;

    public ShowIfEnumAttribute(string conditionalSourceField, params string[] targetValues)
    {
        this.ConditionalSourceField = conditionalSourceField;
        this.targetValues = targetValues;
    }
}

[System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Property | System.AttributeTargets.Class | System.AttributeTargets.Struct, Inherited = true)]
public class HideIfEnumAttribute : PropertyAttribute
{
    public string ConditionalSourceField = "";
    /// <summary>
    /// Unlike ShowIfEnum, this holds a single enum value name to match.
    /// </summary>
    public string targetValue;

    public HideIfEnumAttribute(string conditionalSourceField, string targetValue)
    {
        this.ConditionalSourceField = conditionalSourceField;
        this.targetValue = targetValue;
    }
}

/// <summary>
/// STRINGS
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Property | System.AttributeTargets.Class | System.AttributeTargets.Struct, Inherited = true)]
public class ShowIfStringAttribute : PropertyAttribute
{
    public string ConditionalSourceField = "";
    /// <summary>
    /// The string value the source field is compared against.
    /// </summary>
    public string targetValue;

    public ShowIfStringAttribute(string conditionalSourceField, string targetValue)
    {
        this.ConditionalSourceField = conditionalSourceField;
        this.targetValue = targetValue;
    }
}

/// <summary>
/// DISABLED
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Property | System.AttributeTargets.Class | System.AttributeTargets.Struct, Inherited = true)]
public class DisableInInspectorAttribute : PropertyAttribute
{

}

/// <summary>
/// Sorting Layer Selector
/// </summary>
public class SortingLayerAttribute : PropertyAttribute
{

}

/// <summary>
/// Layer Selector
/// </summary>
public class UnityLayerAttribute : PropertyAttribute
{

}
