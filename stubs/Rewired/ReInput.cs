// Stand-in for Rewired.ReInput (Rewired input): the players and the action names. Actions get ids
// the first time a name is used (by the scripts or the host), so names and ids always agree.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public static class ReInput
    {
        public static PlayerHelper players { get; } = new PlayerHelper();
        public static MappingHelper mapping { get; } = new MappingHelper();

        static ReInput()
        {
            EngineLoop.ResetHooks += () => players.ResetInput();
        }

        public sealed class PlayerHelper
        {
            readonly List<Player> list = new List<Player>();

            internal PlayerHelper()
            {
                SetPlayerCount(4);
            }

            public int playerCount => list.Count;

            public Player GetPlayer(int playerId)
            {
                if (playerId < 0 || playerId >= list.Count)
                {
                    Debug.LogError("Rewired: Player id " + playerId + " is out of range.");
                    return null;
                }

                return list[playerId];
            }

            // Stand-in only: the number of players (4 by default, ids 0.., names "Player0"..).
            public void SetPlayerCount(int count)
            {
                while (list.Count > count)
                    list.RemoveAt(list.Count - 1);
                while (list.Count < count)
                    list.Add(new Player(list.Count, "Player" + list.Count));
            }

            // Stand-in only: releases every button and axis of every player (done on EngineLoop.Reset).
            public void ResetInput()
            {
                foreach (var p in list)
                    p.ResetInput();
            }
        }

        public sealed class MappingHelper
        {
            readonly List<InputAction> actions = new List<InputAction>();
            readonly Dictionary<string, InputAction> byName = new Dictionary<string, InputAction>();

            internal MappingHelper()
            {
            }

            public int GetActionId(string actionName) => GetAction(actionName)?.id ?? -1;

            public InputAction GetAction(string actionName) => actionName == null ? null : RegisterAction(actionName);

            // Stand-in only: gives the action of that name, adding it with the next id if new.
            public InputAction RegisterAction(string actionName)
            {
                if (!byName.TryGetValue(actionName, out var action))
                {
                    action = new InputAction(actions.Count, actionName);
                    actions.Add(action);
                    byName[actionName] = action;
                }

                return action;
            }
        }
    }

    public sealed class InputAction
    {
        internal InputAction(int id, string name)
        {
            this.id = id;
            this.name = name;
        }

        public int id { get; }
        public string name { get; }
    }
}
