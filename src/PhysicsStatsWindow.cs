/*
 * MonoBehaviour with no members; attaching it adds no behaviour.
 */
using HawkNetworking;
using UnityEngine;

using UnityEngine.UI;

public class PhysicsStatsWindow : MonoBehaviour
{

}
