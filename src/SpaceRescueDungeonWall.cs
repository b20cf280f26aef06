/*
 * Holds alternative wall sets and shows at most one of them. Awake hides every set;
 * RandomizeWalls, while visible, hides the current set and shows one picked at random.
 */
using System;
using UnityEngine;

[Serializable]
struct SpaceRescueDungeonWallData
{
    [SerializeField]
    private GameObject[] walls;

    internal void SetVisible(bool bVisible)
    {
        if (walls != null)
        {
            foreach (GameObject wall in walls)
            {
                wall.SetActive(bVisible);
            }
        }
    }
}

class SpaceRescueDungeonWall : MonoBehaviour
{
    [SerializeField]
    private SpaceRescueDungeonWallData[] potentialWalls;

    private bool bIsVisible;
    /// <summary>
    /// The default value has no wall array, so SetVisible before the first RandomizeWalls toggles
    /// nothing.
    /// </summary>
    private SpaceRescueDungeonWallData currentWall;
    
    private void Awake()
    {
        // Start with walls hidden
        foreach (SpaceRescueDungeonWallData wall in potentialWalls)
        {
            wall.SetVisible(false);
        }
    }

    public void SetVisible(bool bIsVisible)
    {
        this.bIsVisible = bIsVisible;
        currentWall.SetVisible(bIsVisible);
    }

    public void RandomizeWalls(System.Random random)
    {
        // When hidden, randomizing keeps the previous choice.
        if (bIsVisible && potentialWalls != null && potentialWalls.Length != 0)
        {
            currentWall.SetVisible(false);
            
            // The upper bound is exclusive: three sets give an index of 0, 1 or 2.
            int index   = random.Next(0, potentialWalls.Length);
            currentWall = potentialWalls[index];
            currentWall.SetVisible(true);
        }
    }
}
