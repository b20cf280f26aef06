/*
 * Inspector-editable rescue job tuning: base fire and rescue counts, their per-player multipliers,
 * and money awarded per task plus an exit bonus.
 */
using System;
using UnityEngine;

[Serializable]
class SpaceRescueJobSettings
{
    public int fireCount;
    public int wobblyRescueCount;

    public float fireCount_perPlayerMultiplier;
    public float wobblyRescueCount_perPlayerMultiplier;

    [Header("Money")]
    public int moneyForFires = 2;
    public int moneyForWobblyRescue = 2;
    public int moneyForPowerRestore = 2;
    public int moneyExitBonus = 10;
}
