/*
 * Component with no members; it marks a GameObject only by its type.
 */
using UnityEngine;

public class SpaceStation : MonoBehaviour
{
}
