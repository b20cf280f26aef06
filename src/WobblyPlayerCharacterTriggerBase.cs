/*
 * Tracks, for each character, the set of its colliders now inside, and lists the character while
 * that set is non-empty. Trigger enter and exit events fill and drain the sets. FixedUpdate and
 * OnDisable catch colliders that leave without an exit event. Every departure goes through Remove,
 * which updates the list before calling OnPlayerExit. OnPlayerEnter is likewise called only after
 * the character is added, so both hooks see the list as it stands after the change.
 */
using System.Collections.Generic;
using HawkNetworking;
using UnityEngine;

/// <summary>
/// Keeps the player characters inside its trigger colliders. A character counts once however many
/// of its colliders are inside: it enters with its first collider and leaves with its last (or when
/// it is destroyed or switched off). Each enter and exit is reported to every listener, to the
/// first/last listeners when the area fills or empties, to the local ones for characters of a local
/// controller, and to the server ones on the server.
/// </summary>
public class WobblyPlayerCharacterTriggerBase : MonoBehaviour
{
    public delegate void WobblyPlayerCharacterTriggerCallback(PlayerCharacter playerCharacter);

    /// <summary>
    /// The characters inside, as a list; it also reads as an array.
    /// </summary>
    public class OverlappingPlayers : List<PlayerCharacter>
    {
        public OverlappingPlayers(IEnumerable<PlayerCharacter> players) : base(players)
        {
        }

        /// <summary>
        /// Each conversion builds a new array, so changing it leaves the list untouched.
        /// </summary>
        public static implicit operator PlayerCharacter[](OverlappingPlayers players)
        {
            return players.ToArray();
        }
    }

    public event WobblyPlayerCharacterTriggerCallback onPlayerEnter;
    public event WobblyPlayerCharacterTriggerCallback onPlayerExit;
    public event WobblyPlayerCharacterTriggerCallback onFirstPlayerEnter;
    public event WobblyPlayerCharacterTriggerCallback onLastPlayerExit;

    public event WobblyPlayerCharacterTriggerCallback onLocalPlayerEnter;
    public event WobblyPlayerCharacterTriggerCallback onLocalPlayerExit;
    public event WobblyPlayerCharacterTriggerCallback onFirstLocalPlayerEnter;
    public event WobblyPlayerCharacterTriggerCallback onLastLocalPlayerExit;

    public event WobblyPlayerCharacterTriggerCallback onServerPlayerEnter;
    public event WobblyPlayerCharacterTriggerCallback onServerPlayerExit;
    public event WobblyPlayerCharacterTriggerCallback onServerFirstPlayerEnter;
    public event WobblyPlayerCharacterTriggerCallback onServerLastPlayerExit;

    private readonly List<PlayerCharacter> players = new List<PlayerCharacter>();
    private readonly Dictionary<PlayerCharacter, HashSet<Collider>> playerColliders = new Dictionary<PlayerCharacter, HashSet<Collider>>();
    // Local when they entered: a local character that is destroyed inside still leaves as one.
    private readonly HashSet<PlayerCharacter> localPlayers = new HashSet<PlayerCharacter>();

    /// <summary>
    /// A copy: listeners may change who is inside while the caller walks it.
    /// </summary>
    public OverlappingPlayers GetOverlappingPlayers()
    {
        return new OverlappingPlayers(players);
    }

    public List<PlayerCharacter> GetOverlappingLocalPlayers()
    {
        // Locality is checked at call time through the controller. This can differ from
        // localPlayers, which records locality at entry.
        return players.FindAll(IsLocal);
    }

    public bool ContainsPlayers()
    {
        return players.Count > 0;
    }

    public bool ContainsLocalPlayers()
    {
        return players.Exists(IsLocal);
    }

    public bool ContainsPlayer(PlayerCharacter playerCharacter)
    {
        // A null or destroyed character gives false without searching the list.
        return playerCharacter && players.Contains(playerCharacter);
    }

    public bool ContainsLocalPlayer(PlayerCharacter playerCharacter)
    {
        return ContainsPlayer(playerCharacter) && IsLocal(playerCharacter);
    }

    protected virtual void OnPlayerEnter(PlayerCharacter playerCharacter)
    {
        // The character is already in players, so a count of 1 means the area was empty before it.
        // With one character inside, a second entering sees 2 and fires no first-enter event.
        bool bFirst = players.Count == 1;
        onPlayerEnter?.Invoke(playerCharacter);
        if (bFirst)
        {
            onFirstPlayerEnter?.Invoke(playerCharacter);
        }

        if (IsLocal(playerCharacter))
        {
            localPlayers.Add(playerCharacter);
            // The count is read after the add, so 1 marks the first local character.
            bool bFirstLocal = localPlayers.Count == 1;
            onLocalPlayerEnter?.Invoke(playerCharacter);
            if (bFirstLocal)
            {
                onFirstLocalPlayerEnter?.Invoke(playerCharacter);
            }
        }

        // The server check runs on every enter rather than once. The server events reuse bFirst,
        // so they follow all characters, not only local ones.
        if (HawkNetworkManager.DefaultInstance.IsServer())
        {
            onServerPlayerEnter?.Invoke(playerCharacter);
            if (bFirst)
            {
                onServerFirstPlayerEnter?.Invoke(playerCharacter);
            }
        }
    }

    protected virtual void OnPlayerExit(PlayerCharacter playerCharacter)
    {
        // Remove has already taken the character out, so 0 means the area is now empty.
        bool bLast = players.Count == 0;
        onPlayerExit?.Invoke(playerCharacter);
        if (bLast)
        {
            onLastPlayerExit?.Invoke(playerCharacter);
        }

        // Remove returns true only for characters recorded as local on entry. Such a character
        // still raises the local exit even if its controller is gone.
        if (localPlayers.Remove(playerCharacter))
        {
            onLocalPlayerExit?.Invoke(playerCharacter);
            if (localPlayers.Count == 0)
            {
                onLastLocalPlayerExit?.Invoke(playerCharacter);
            }
        }

        if (HawkNetworkManager.DefaultInstance.IsServer())
        {
            onServerPlayerExit?.Invoke(playerCharacter);
            if (bLast)
            {
                onServerLastPlayerExit?.Invoke(playerCharacter);
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        PlayerCharacter playerCharacter = other.GetComponentInParent<PlayerCharacter>();
        if (!playerCharacter)
        {
            return;
        }

        if (!playerColliders.TryGetValue(playerCharacter, out HashSet<Collider> inside))
        {
            inside = new HashSet<Collider>();
            playerColliders.Add(playerCharacter, inside);
        }

        // Add returns false for a collider already in the set, so a repeated enter counts nothing
        // twice. A count of 1 after adding means this is the character's first collider inside.
        if (inside.Add(other) && inside.Count == 1)
        {
            players.Add(playerCharacter);
            OnPlayerEnter(playerCharacter);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        PlayerCharacter playerCharacter = other.GetComponentInParent<PlayerCharacter>();
        // Exits for colliders or characters that were never recorded are ignored.
        if (playerCharacter && playerColliders.TryGetValue(playerCharacter, out HashSet<Collider> inside) && inside.Remove(other) && inside.Count == 0)
        {
            Remove(playerCharacter);
        }
    }

    // A destroyed or switched-off collider sends no exit.
    private void FixedUpdate()
    {
        // The loop walks a copy because Remove, and listeners it triggers, change players.
        foreach (PlayerCharacter playerCharacter in new List<PlayerCharacter>(players))
        {
            if (playerCharacter && playerColliders.TryGetValue(playerCharacter, out HashSet<Collider> inside))
            {
                // Drops colliders that are destroyed, disabled or inactive in the hierarchy. These
                // never send an exit.
                inside.RemoveWhere(collider => !collider || !collider.enabled || !collider.gameObject.activeInHierarchy);
                if (inside.Count > 0)
                {
                    continue;
                }
            }

            // Reached when the character is destroyed, has no collider set, or has an emptied set.
            Remove(playerCharacter);
        }
    }

    private void OnDisable()
    {
        // Empties the area when the trigger is switched off, so exit and last-exit listeners still
        // fire.
        foreach (PlayerCharacter playerCharacter in new List<PlayerCharacter>(players))
        {
            Remove(playerCharacter);
        }
    }

    private void Remove(PlayerCharacter playerCharacter)
    {
        playerColliders.Remove(playerCharacter);
        // Matches by reference and removes every occurrence.
        players.RemoveAll(item => ReferenceEquals(item, playerCharacter));
        OnPlayerExit(playerCharacter);
    }

    private static bool IsLocal(PlayerCharacter playerCharacter)
    {
        // A null or destroyed character, or one without a controller, is not local.
        PlayerController playerController = playerCharacter ? playerCharacter.GetPlayerController() : null;
        return playerController && playerController.IsLocal();
    }
}
