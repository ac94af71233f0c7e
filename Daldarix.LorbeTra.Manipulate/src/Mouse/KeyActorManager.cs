/*
 * Dispatches key events to key actors kept in a list sorted by priority. Each event is offered
 * from the highest priority down, and the first actor that reports it consumed stops the walk.
 * Null entries are skipped, and each priority holds at most one actor.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.LorbeTra.Manipulate.Interfaces;

namespace Daldarix.LorbeTra.Manipulate.Mouse
{
    public class KeyActorManager : IKeyActorManager
    {
        /// <summary>
        /// A duplicate priority throws instead of replacing the actor, so callers must remove an
        /// actor before re-adding at that priority.
        /// </summary>
        public void SetKeyActor(int priority, IKeyActor actor)
        {
            if (keyActors.ContainsKey(priority))
                throw new ApplicationException("Do not create same-priority key actors.");

            keyActors.Add(priority, actor);
        }

        /// <summary>
        /// Removing an absent priority throws, so every remove must match an earlier set.
        /// </summary>
        public void RemoveKeyActor(int priority)
        {
            if (!keyActors.ContainsKey(priority))
                throw new ApplicationException(
                    "Could not find priority of key-actor to remove. Most likely a problem with the insert/remove key actor logic higher on the stack.");

            keyActors.Remove(priority);
        }

        public bool OnKeyDown(KeyEventArgs eventArgs)
        {
            // Example: actors at priorities 1, 5 and 10 are asked in the order 10, 5, 1.
            for (var i = keyActors.Count - 1; i >= 0; i--)
            {
                var actor = keyActors.Values[i];
                if (actor != null)
                {
                    var wasConsumed = actor.KeyDown(eventArgs);
                    if (wasConsumed) return true;
                }
            }

            return false;
        }

        public bool OnKeyUp(KeyEventArgs eventArgs)
        {
            for (var i = keyActors.Count - 1; i >= 0; i--)
            {
                var actor = keyActors.Values[i];
                if (actor != null)
                {
                    var wasConsumed = actor.KeyUp(eventArgs);
                    if (wasConsumed) return true;
                }
            }

            return false;
        }

        private readonly SortedList<int, IKeyActor> keyActors = new SortedList<int, IKeyActor>();
    }
}
