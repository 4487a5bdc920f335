/*
 * Holds the state name constants. AllNames builds, once, a list of every public constant string
 * declared in StateNames and in any loaded type deriving from it.
 */
using Magic;
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Magic.StateMachine
{
    public class StateNames
    {
        public const string Base = "Base";

        public const string Dead = "Dead";

        public const string GodMode = "GodMode";

        public const string Stun = "Stun";

        public const string NormalBehavior = "NormalBehavior";
        public const string FastRunTransition = "FastRunTransition";

        public const string NormalMovement = "NormalMovement";

        public const string Dash = "Dash";

        public const string Hide = "Hide"; 
        
        public const string Puppet = "Puppet";

        public const string FlyMode = "FlyMode";

        public const string GrabCorner = "GrabCorner";

        public const string Attack = "Attack";

        public const string StickOnWall = "StickOnWall";

        public const string Transform = "Transform";

        public const string Hook = "Hook";

        public const string Ejected = "Ejected";

        public const string Teleport = "Teleport";

        public const string Zipline = "Zipline";

        public const string MoveTo = "MoveTo";
        public const string Captured = "Captured";
        public const string Freeze = "Freeze";

        static string[] allNames;

        public static string[] AllNames
        {
            get
            {
                // Computed on first access and cached. Later calls return the same array, so types
                // loaded afterwards are not added.
                if (allNames == null)
                {
                    // Only const fields qualify: IsLiteral is true for const, and the IsInitOnly
                    // test leaves out static readonly fields. The base names are sorted.
                    allNames = typeof(StateNames).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy)
                        .Where(fi => fi.IsLiteral && !fi.IsInitOnly)
                        .Select(field => field.GetValue(null)).Cast<string>()
                        .OrderBy(name => name)
                        .Select(name => name)
                        .ToArray();

                    // Types assignable to StateNames include StateNames itself and every subclass
                    // in every loaded assembly.
                    Type[] types = AppDomain.CurrentDomain.GetAssemblies().SelectMany(domainAssembly => domainAssembly.GetTypes()).Where((assemblyType) => typeof(StateNames).IsAssignableFrom(assemblyType)).Select(a => a).ToArray();

                    for (int i = 0; i < types.Length; i++)
                    {
                        // Union keeps the order already built and drops repeats, so each type's
                        // new names go to the end in that type's own sorted order. Example: a
                        // subclass adding "Swim" and "Climb" gives the sorted base names followed
                        // by "Climb" and then "Swim". The pass over StateNames itself adds
                        // nothing.
                        allNames = allNames.Union(
                        types[i].GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy)
                            .Where(fi => fi.IsLiteral && !fi.IsInitOnly)
                            .Select(field => field.GetValue(null)).Cast<string>()
                            .OrderBy(name => name)
                            .Select(name => name)
                            .ToArray()).ToArray();
                    }
                }

                return allNames;
            }
        }
    }
    /// <summary>
    /// Empty PropertyAttribute that serves only as a marker on fields.
    /// </summary>
    public class StateName : PropertyAttribute
    {

    }
}
