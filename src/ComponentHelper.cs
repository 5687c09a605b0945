using System;
using UnityEngine;

/// <summary>
/// Adds a component by the simple name of its class, which must be a non-abstract Component in
/// this assembly.
/// </summary>
public static class ComponentHelper
{
    /// <summary>
    /// Returns the new component, or null when no such class exists.
    /// </summary>
    public static Component AddComponent(GameObject go, string className)
    {
        foreach (Type type in typeof(ComponentHelper).Assembly.GetTypes())
        {
            if (type.Name == className && type.IsSubclassOf(typeof(Component)) && !type.IsAbstract)
            {
                return go.AddComponent(type);
            }
        }
        return null;
    }
}
