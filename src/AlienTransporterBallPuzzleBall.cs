/*
 * Networked sub-behaviour that declares no members of its own.
 */
using HawkNetworking;

public class AlienTransporterBallPuzzleBall : HawkNetworkSubBehaviour
{

}
