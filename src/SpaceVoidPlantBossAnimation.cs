/*
 * Relays animation events on this object to the boss, which uses them to time its attacks.
 */
using UnityEngine;

class SpaceVoidPlantBossAnimation : MonoBehaviour {
	[SerializeField] SpaceVoidPlantBoss boss;

	void AnimationEvent_InAngryMode() {
		if (boss) {
			boss.AnimationEvent_InAngryMode();
		}
	}
	
	void AnimationEvent_InCalmMode() {
		if (boss) {
			boss.AnimationEvent_InCalmMode();
		}
	}
}
