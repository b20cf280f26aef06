/*
 * Serializable pairing of a string key with a Transform.
 */
using System;

using UnityEngine;
using UnityEngine.Events;

[Serializable]
struct SpaceDinerJobNPCKeyTransform
{
    public string key;
    public Transform transform;
}
