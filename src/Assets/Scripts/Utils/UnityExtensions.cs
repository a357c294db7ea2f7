using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public static class UnityExtensions
{
    private static readonly Regex CamelCaseBoundary = new Regex("(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])");

    /// <summary>
    /// The first descendant of parent (breadth first, inactive ones included) whose name is name;
    /// with partialMatch a name containing it will do. Null when there is none.
    /// </summary>
    public static Transform RetrieveChild(this Transform parent, string name, bool partialMatch = false, bool ignoreCase = false)
    {
        if (parent == null || string.IsNullOrEmpty(name))
        {
            return null;
        }

        foreach (Transform child in Descendants(parent))
        {
            if (NameMatches(child.name, name, partialMatch, ignoreCase))
            {
                return child;
            }
        }
        return null;
    }

    /// <summary>Every descendant of parent whose name contains name, breadth first.</summary>
    public static List<Transform> RetrieveChildren(this Transform parent, string name)
    {
        var result = new List<Transform>();
        if (parent == null)
        {
            return result;
        }

        foreach (Transform child in Descendants(parent))
        {
            if (NameMatches(child.name, name, true, false))
            {
                result.Add(child);
            }
        }
        return result;
    }

    /// <summary>Whether the animator's controller has a parameter of that name and type.</summary>
    public static bool HasParameterOfType(this Animator animator, string name, AnimatorControllerParameterType type)
    {
        if (animator == null || string.IsNullOrEmpty(name))
        {
            return false;
        }

        foreach (AnimatorControllerParameter parameter in animator.parameters)
        {
            if (parameter.type == type && parameter.name == name)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>"TheCelestialHalls" gives "The Celestial Halls".</summary>
    public static string SplitCamelCase(this string text)
    {
        return string.IsNullOrEmpty(text) ? text : CamelCaseBoundary.Replace(text, " ");
    }

    /// <summary>Shorthand for string.Format.</summary>
    public static string Form(this string format, params object[] args)
    {
        return string.Format(format, args);
    }

    /// <summary>False for a zero (never set) or NaN quaternion, which can't be used as a rotation.</summary>
    public static bool IsValid(this Quaternion rotation)
    {
        float sqr = rotation.x * rotation.x + rotation.y * rotation.y + rotation.z * rotation.z + rotation.w * rotation.w;
        return !float.IsNaN(sqr) && sqr > 1e-6f;
    }

    private static IEnumerable<Transform> Descendants(Transform parent)
    {
        var queue = new Queue<Transform>();
        queue.Enqueue(parent);
        while (queue.Count > 0)
        {
            Transform current = queue.Dequeue();
            for (int i = 0; i < current.childCount; i++)
            {
                Transform child = current.GetChild(i);
                yield return child;
                queue.Enqueue(child);
            }
        }
    }

    private static bool NameMatches(string candidate, string name, bool partialMatch, bool ignoreCase)
    {
        var comparison = ignoreCase ? System.StringComparison.OrdinalIgnoreCase : System.StringComparison.Ordinal;
        return partialMatch ? candidate.IndexOf(name, comparison) >= 0 : string.Equals(candidate, name, comparison);
    }
}
