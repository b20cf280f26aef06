using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The event a ColliderTriggerEvent raises: the trigger and the collider that entered it.
/// </summary>
[Serializable]
public class ColliderTriggerUnityEvent : UnityEvent<ColliderTriggerEvent, Collider>
{
}
