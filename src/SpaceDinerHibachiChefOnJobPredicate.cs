/*
 * Reports whether the linked chef's on-job state matches bReturnTrueWhenOnJob: on the job if set,
 * off it if not, and false when no chef is assigned.
 */
using UnityEngine;

public class SpaceDinerHibachiChefOnJobPredicate : PredicateComponent
{
    [SerializeField] bool bReturnTrueWhenOnJob = false;
    [SerializeField] SpaceDinerHibachiChef chef = null;

    public override bool IsTrue()
    {
        if (chef)
        {
            if (!bReturnTrueWhenOnJob)
            {
                return !chef.IsOnJob();
            }
            else
            {
                return chef.IsOnJob();
            }
        }

        return false;
    }
}
