/*
 * Gives player characters inside a trigger area moon-surface effects. When a character enters,
 * this code subscribes to its sound events, stores a per-character record and sets a Terrain-only
 * footprint emitter. On exit it undoes these steps. Each physics step raycasts under one
 * overlapping character in round-robin order to decide whether it stands on the Terrain layer.
 * Step, jump and big-landing sounds then spawn particles only for characters flagged as on the
 * moon. The `characterMoonData` dictionary is the shared state linking the enter/exit handlers,
 * the raycast check and the sound callbacks.
 */
using HawkNetworking;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Per-character state: `bLeftFootStep` records which foot last stepped, and `bOnMoon` holds the
/// most recent raycast result.
/// </summary>
class CharacterMoonData {
  public bool bLeftFootStep = false;
  public bool bOnMoon = false;
}

public class MissionToTheMoonArea : HawkNetworkBehaviour {
  // Serialize Fields
  [SerializeField]
  private WobblyPlayerCharacterTrigger characterTrigger;
  [SerializeField]
  private FootPrintEmitterSettings footPrintEmitterSettings;
  [SerializeField]
  private BaseParticle stepParticlePrefab;
  [SerializeField]
  private BaseParticle jumpParticlePrefab;
  [SerializeField]
  private BaseParticle landedParticlePrefab;

  // Private Variables
  Dictionary<PlayerCharacter, CharacterMoonData> characterMoonData = new Dictionary<PlayerCharacter, CharacterMoonData>();

  /// <summary>
  /// Round-robin cursor: with 3 overlapping characters, each one is checked every third
  /// `FixedUpdate`.
  /// </summary>
  int lastCharacterIndex = 0;
  int checkMoonMask;
  int terrainMask;

  protected override void NetworkStart(HawkNetworkObject networkObject) {
    base.NetworkStart(networkObject);

    characterTrigger.onPlayerEnter += OnPlayerEntered;
    characterTrigger.onPlayerExit += OnPlayerExited;
    // Characters already inside when the network starts are treated as if they had just entered.
    foreach(PlayerCharacter playerCharacter in characterTrigger.GetOverlappingPlayers()) {
      OnPlayerEntered(playerCharacter);
    }

    checkMoonMask = LayerMask.GetMask("Terrain", "World", "Building");
    terrainMask = LayerMask.GetMask("Terrain");
  }

  protected override void OnDestroy() {
    base.OnDestroy();

    // Unsubscribes and drops data only for characters still overlapping at destruction.
    foreach(PlayerCharacter playerCharacter in characterTrigger.GetOverlappingPlayers()) {
      if(playerCharacter) {
        PlayerCharacterSound playerCharacterSound = playerCharacter.GetPlayerCharacterSound();
        if(playerCharacterSound) {
          playerCharacterSound.onPlayOneShot -= OnPlayOneShot;
          playerCharacterSound.onPlayStepOneShot -= OnPlayStepOneshot;
        }
      }

      characterMoonData.Remove(playerCharacter);
    }
  }
  void FixedUpdate() {
    CheckOnMoonCharacter();
  }

  void CheckOnMoonCharacter() {
    List<PlayerCharacter> playerCharacters = characterTrigger.GetOverlappingPlayers();
    if(playerCharacters.Count > 0) {
      // The modulo keeps the cursor in range after characters leave; for example, cursor 5 with 3
      // characters selects index 2.
      lastCharacterIndex %= playerCharacters.Count;

      PlayerCharacter playerCharacter = playerCharacters[lastCharacterIndex];
      if(characterMoonData.TryGetValue(playerCharacter, out CharacterMoonData moonData)) {
        RaycastHit hit;
        // The ray starts 0.1 above the feet and is 1 long, so it reaches 0.9 below them and
        // ignores triggers.
        if(Physics.Raycast(playerCharacter.GetPlayerCharacterMovement().GetCenterFeetPosition() + new Vector3(0f, 0.1f, 0f), Vector3.down, out hit, 1f, checkMoonMask, QueryTriggerInteraction.Ignore)) {
          // A World or Building hit blocks the ray and counts as off the moon; only a
          // Terrain-layer hit sets the flag.
          moonData.bOnMoon = ((1 << hit.collider.gameObject.layer) & terrainMask) != 0; // We consider Terrain layer as Moon location
        } else {
          moonData.bOnMoon = false;
        }
      }

      // The cursor grows without bound here and is wrapped by the modulo on the next step.
      lastCharacterIndex++;
    }
  }

  void OnPlayerEntered(PlayerCharacter playerCharacter) {
    PlayerCharacterSound playerCharacterSound = playerCharacter.GetPlayerCharacterSound();
    if(playerCharacterSound) {
      playerCharacterSound.onPlayOneShot += OnPlayOneShot;
      playerCharacterSound.onPlayStepOneShot += OnPlayStepOneshot;

      // `Dictionary.Add` throws if the character is already present, so each enter must be paired
      // with an exit before the next enter.
      characterMoonData.Add(playerCharacter, new CharacterMoonData());
    }

    // The footprint emitter is configured even when the character has no sound component.
    PlayerCharacterFootPrintEmitter playerCharacterFootPrintEmitter = playerCharacter.gameObject.GetOrAddComponent<PlayerCharacterFootPrintEmitter>();
    if(playerCharacterFootPrintEmitter) {
      playerCharacterFootPrintEmitter.SetEmitter(footPrintEmitterSettings, LayerMask.GetMask("Terrain"));
    }
  }

  void OnPlayerExited(PlayerCharacter playerCharacter) {
    PlayerCharacterSound playerCharacterSound = playerCharacter.GetPlayerCharacterSound();
    if(playerCharacterSound) {
      playerCharacterSound.onPlayOneShot -= OnPlayOneShot;
      playerCharacterSound.onPlayStepOneShot -= OnPlayStepOneshot;

      characterMoonData.Remove(playerCharacter);
    }

    PlayerCharacterFootPrintEmitter playerCharacterFootPrintEmitter = playerCharacter.gameObject.GetComponent<PlayerCharacterFootPrintEmitter>();
    if(playerCharacterFootPrintEmitter) {
      // On exit, the emitter is reset to default settings with an `int.MaxValue` mask.
      playerCharacterFootPrintEmitter.SetEmitter(new FootPrintEmitterSettings(), int.MaxValue);
    }
  }

  void OnPlayStepOneshot(PlayerCharacter playerCharacter, FMOD.Studio.EventInstance eventInstance, PlayerCharacterSound.PlayerSoundEvent playerSoundEvent) {

    if(characterMoonData.TryGetValue(playerCharacter, out CharacterMoonData moonData)) {
      // Off the moon, steps produce no particles and the foot toggle is not advanced.
      if(!moonData.bOnMoon) return;   

      // The flag alternates feet: the first moon step after entering flips false to true and uses
      // the left foot.
      moonData.bLeftFootStep = !moonData.bLeftFootStep;

      if(moonData.bLeftFootStep) {
        RagdollFoot leftFoot = playerCharacter.GetPlayerBody().GetLeftFoot();
        if(stepParticlePrefab) {
          UnitySingleton<ParticleManager>.Instance.PopPlayPush(
            stepParticlePrefab, leftFoot.transform.position, leftFoot.transform.rotation
          );
        }
      } else {
        RagdollFoot rightFoot = playerCharacter.GetPlayerBody().GetRightFoot();
        if(stepParticlePrefab) {
          UnitySingleton<ParticleManager>.Instance.PopPlayPush(
            stepParticlePrefab, rightFoot.transform.position, rightFoot.transform.rotation
          );
        }
      }
    }
  }

  void OnPlayOneShot(PlayerCharacter playerCharacter, PlayerCharacterSound.PlayerSoundEvent playerSoundEvent) {
    if(characterMoonData.TryGetValue(playerCharacter, out CharacterMoonData moonData)) {
      if(!moonData.bOnMoon) return;

      // Only Jump and OnLandedBig spawn particles; all other sound events are ignored.
      switch(playerSoundEvent) {
        case PlayerCharacterSound.PlayerSoundEvent.Jump:
          PlayerCharacterMovement movement = playerCharacter.GetPlayerCharacterMovement();
          if(movement && jumpParticlePrefab) {
            UnitySingleton<ParticleManager>.Instance.PopPlayPush(jumpParticlePrefab, movement.GetCenterFeetPosition(), movement.GetPlayerBody().transform.rotation);
          }
          break;

        case PlayerCharacterSound.PlayerSoundEvent.OnLandedBig:
          PlayerCharacterMovement landedMovement = playerCharacter.GetPlayerCharacterMovement();
          if(landedMovement && landedParticlePrefab) {
            UnitySingleton<ParticleManager>.Instance.PopPlayPush(landedParticlePrefab, landedMovement.GetCenterFeetPosition(), landedMovement.GetPlayerBody().transform.rotation);
          }
          break;
      }
    }
  }

  /// <summary>
  /// Any collider whose parent has a `WorldDynamicObject` gets scene changes disallowed; nothing in
  /// this class re-allows them.
  /// </summary>
  void OnTriggerEnter(Collider other) {
    WorldDynamicObject worldDynamicObject = other.GetComponentInParent<WorldDynamicObject>();
    if(worldDynamicObject) {
      worldDynamicObject.SetAllowedSceneChanged(false);
    }
  }
}
