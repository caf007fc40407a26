/*
 * Collects reset actions from the server's caches and runs them all when Reset is called.
 */
using System;
using System.Collections.Generic;

namespace SelraNia.Server.Common.StaticFields
{
    /// <summary>
    /// The server's static state (its caches), which Reset() empties.
    /// </summary>
    public static class StaticFields
    {
        private static readonly List<Action> resets = new List<Action>();

        public static void Register(Action reset)
        {
            lock (resets)
            {
                resets.Add(reset);
            }
        }

        public static void Reset()
        {
            lock (resets)
            {
                // Runs the actions in registration order while holding the lock, so no other
                // thread can register an action in the middle of a run.
                resets.ForEach(reset => reset());
            }
        }
    }
}
