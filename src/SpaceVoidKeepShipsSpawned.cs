/*
 * Keeps a set of chunk objects active only while players are in an area, driven from the server.
 * At network start the server handles players already inside, then follows the area's first-enter
 * and last-exit events. Entry activates every chunk object and cancels any pending shutdown, and
 * exit starts a coroutine that deactivates them after half a second. Only one shutdown is kept in
 * lastPlayerExitCoroutine, so leaving and re-entering within that half second leaves the chunks
 * active.
 */
using System.Collections;
using System.Collections.Generic;
using HawkNetworking;
using UnityEngine;

class SpaceVoidKeepShipsSpawned : HawkNetworkBehaviour
{
    [SerializeField] 
    WobblyPlayerCharacterTriggerNonNetworked characterArea;

    [SerializeField] 
    GameObject[] chunkObjects;

    Coroutine lastPlayerExitCoroutine;

    protected override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        if (networkObject.IsServer())
        {
            // A player already inside raises no first-enter event, so one is handled directly
            // before subscribing.
            if (characterArea.ContainsPlayers())
            {
                OnServerFirstPlayerEnter(characterArea.GetOverlappingPlayers()[0]);
            }
            characterArea.onServerFirstPlayerEnter += OnServerFirstPlayerEnter;
            characterArea.onServerLastPlayerExit += OnServerLastPlayerExit;
        }
    }

    void OnServerFirstPlayerEnter(PlayerCharacter playerCharacter)
    {
        if (lastPlayerExitCoroutine != null)
        {
            StopCoroutine(lastPlayerExitCoroutine);
            lastPlayerExitCoroutine = null;
        }

        foreach (GameObject go in chunkObjects)
        {
            if (go)
            {
                go.SetActive(true);
            }
        }
    }

    void OnServerLastPlayerExit(PlayerCharacter playerCharacter)
    {
        // A pending shutdown is stopped first, so repeated exits never leave two coroutines
        // running.
        if (lastPlayerExitCoroutine != null)
        {
            StopCoroutine(lastPlayerExitCoroutine);
            lastPlayerExitCoroutine = null;
        }

        lastPlayerExitCoroutine = StartCoroutine(DeactivateShipsAfterDelay());
    }

    IEnumerator DeactivateShipsAfterDelay()
    {
        yield return new WaitForSeconds(0.5f);

        foreach (GameObject go in chunkObjects)
        {
            if (go)
            {
                go.SetActive(false);
            }
        }
    }
}
