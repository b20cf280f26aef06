/*
 * Relays animator events from the ship's clips to the job ship and drives its thrusters: on when
 * the ship starts or takes off, off just before landing. SetJobShip must run first, because it is
 * where the thrusters are looked up on the job ship's object. Until then, each event silently does
 * nothing.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class SpaceMechanicJobShipAnimation : MonoBehaviour {
   private SpaceMechanicJobShip jobShip;
   private SpaceMechanicJobShipThrusters thrusters;

   // animator events

   public void AnimationEvent_ShipStarted() {
      if (jobShip) {
         jobShip.AnimationEvent_ShipStarted();
      }
      if (thrusters) {
         thrusters.ServerSetThrustersOn(true);
      }
   }

   public void AnimationEvent_ShipPreLanded() {
      if (jobShip) {
         jobShip.AnimationEvent_ShipPreLanded();
      }
      // Thrusters cut at pre-landing rather than at touchdown, and the landed event leaves them
      // alone.
      if (thrusters) {
         thrusters.ServerSetThrustersOn(false);
      }
   }

   public void AnimationEvent_ShipLanded() {
      if (jobShip) {
         jobShip.AnimationEvent_ShipLanded();
      }
   }

   public void AnimationEvent_ShipTakenOff() {
      if (jobShip) {
         jobShip.AnimationEvent_ShipTakenOff();
      }
      if (thrusters) {
         thrusters.ServerSetThrustersOn(true);
      }
   }

   public void AnimationEvent_ShipFlownAway() {
      if (jobShip) {
         jobShip.AnimationEvent_ShipFlownAway();
      }
   }

   internal void SetAnimatorController(RuntimeAnimatorController controller) {
      Animator animator = gameObject.GetOrAddComponent<Animator>();
      animator.runtimeAnimatorController = controller;
      // Stepping with physics keeps the animated ship in sync with physics-driven bodies riding on
      // it.
      animator.updateMode = AnimatorUpdateMode.AnimatePhysics;
      // A zero-length update applies the controller's first state at once without advancing time.
      animator.Update(0f);
   }

   // Jobship

   internal void SetJobShip(SpaceMechanicJobShip jobShip) {
      this.jobShip = jobShip;
      if (jobShip) {
         thrusters = jobShip.GetComponent<SpaceMechanicJobShipThrusters>();
      }
   }
}
