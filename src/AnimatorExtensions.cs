/*
 * Extends Animator with a check for a parameter matching both name and type, found by a linear
 * scan of its parameters.
 */
using UnityEngine;

public static class AnimatorExtensions
{
    public static bool HasParameterOfType(this Animator self, string name, AnimatorControllerParameterType type)
    {
        var parameters = self.parameters;
        foreach (var currParam in parameters)
        {
            // A parameter with the same name but another type does not count, so the loop
            // continues.
            if (currParam.type == type && currParam.name == name)
            {
                return true;
            }
        }
        return false;
    }
}
