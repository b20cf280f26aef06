/*
 * Passes a sleep hit to the parent boss and ignores the duration, since boss sleep does not wear
 * off.
 */
using UnityEngine;

internal class SpaceVoidPlantBossSleep : MonoBehaviour, ISleepable {
    public void ServerSleep(float seconds) {
        if (GetComponentInParent<SpaceVoidPlantBoss>() is { } boss && boss) {
            boss.ServerSleep();
        }
    }
}
