/*
 * A serializable bool UnityEvent, so listeners can be wired in the Inspector.
 */
using System;
using UnityEngine.Events;

[Serializable]
public class SpaceMechanicJobShipFeetEvent : UnityEvent<bool> { }
