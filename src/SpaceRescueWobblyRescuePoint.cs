/*
 * Counts an object that enters a delivery trigger as a rescue. The NPC is hidden at network start.
 * A non-trigger collider whose DynamicObject passes isAllowedToDeliver fires onRescuedWobbly, and
 * if the collider also has a CharacterCustomize above it, the NPC reappears wearing those clothes.
 */
using System;
using HawkNetworking;
using UnityEngine;
using Object = UnityEngine.Object;

public class SpaceRescueWobblyRescuePoint : HawkNetworkBehaviour
{
    public event Action<SpaceRescueWobblyRescuePoint, DynamicObject> onRescuedWobbly;

    [SerializeField] private CharacterCustomize npc;
    [SerializeField] private ColliderTriggerEvent deliverTrigger;
        
    public HawkFuncBool<DynamicObject> isAllowedToDeliver = new HawkFuncBool<DynamicObject>();
    
    protected override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);
        
        npc.gameObject.SetActive(false);
        
        deliverTrigger.onTriggerEnter.AddListener(OnDeliverTriggerEnter);
    }

    private void OnDeliverTriggerEnter(ColliderTriggerEvent triggerEvent, Collider collider)
    {
        // Trigger colliders are skipped, so only solid colliders count as deliveries.
        if (collider.isTrigger)
        {
            return;
        }

        // A visible NPC means a rescue has already happened here, so later entries are ignored. A
        // delivery without a CharacterCustomize leaves the NPC hidden and allows more rescues.
        if (npc.gameObject.activeInHierarchy)
        {
            return;
        }

        DynamicObject dynamicObject = collider.GetComponentInParent<DynamicObject>();

        if (dynamicObject && isAllowedToDeliver.Invoke(dynamicObject))
        {
            CharacterCustomize characterCustomize = collider.GetComponentInParent<CharacterCustomize>();
            if (characterCustomize)
            {
                VanishComponent.Reappear(npc.gameObject);
                npc.SetClothesData(characterCustomize.GetClothesData());
            }
            
            onRescuedWobbly?.Invoke(this, dynamicObject);
        }
    }
}
