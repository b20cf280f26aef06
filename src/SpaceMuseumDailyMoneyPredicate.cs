/*
 * Reports true only while the scene's daily money persist object exists and its money is ready,
 * looking it up again when absent.
 */
using UnityEngine;

public class SpaceMuseumDailyMoneyPredicate : PredicateComponent
{
    SpaceMuseumDailyMoneyPersist persist;

    private void Awake()
    {
        persist = FindObjectOfType<SpaceMuseumDailyMoneyPersist>();
    }

    public override bool IsTrue()
    {
        if (!persist)
            persist = FindObjectOfType<SpaceMuseumDailyMoneyPersist>();

        return persist && persist.IsMoneyReady();
    }
}
