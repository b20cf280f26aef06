/*
 * Adds blur and tint image effects to the GameplayCamera on this object, eases them in over half a
 * second, holds them, then eases them out and removes itself. Start creates both effects at rest
 * values and passes the serialized settings to Set, which starts the single UpdateEffect
 * coroutine. Every Set call stores new values and resets timeSinceSet, so the hold ends
 * destroyAfterSeconds - SmoothSeconds after the latest call. A Set call during the fade-out
 * rewinds timeSinceStart, and the fade-in resumes from the current strength. With the default 1.0
 * s, the fade-in runs 0–0.5 s after Start and the fade-out 0.5–1.0 s after the last Set.
 */
using System.Collections;
using UnityEngine;

[DisallowMultipleComponent]
public class SpacePlant_LotusEffect : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] private float destroyAfterSeconds = 1.0f;

    [Header("Blur Settings")]
    [SerializeField] private int iterations = 0;
    [SerializeField] private int downRes = 0;

    [Header("Tint Settings")]
    [SerializeField, ColorUsage(false, true)] private Color tint;

    private const float SmoothSeconds = 0.5f;

    private ImageEffect_Blur blurEffect;
    private ImageEffect_Tint tintEffect;

    private float timeSinceSet = 0;

    private float timeSinceStart;
    private Coroutine updateCoroutine;

    private void Start()
    {
        // Anchors the fade-in: t in UpdateEffect reaches 1 after SmoothSeconds from this time.
        timeSinceStart = Time.time;

        GameplayCamera gameCam = GetComponent<GameplayCamera>();
        if (gameCam)
        {
            blurEffect = gameCam.gameObject.AddComponent<ImageEffect_Blur>();
            tintEffect = gameCam.gameObject.AddComponent<ImageEffect_Tint>();

            if (blurEffect)
            {
                // Both effects start at the values the fade-in begins from, so no full-strength
                // frame shows before the coroutine first runs.
                blurEffect.Set(0, 0);
            }
            if (tintEffect)
            {
                tintEffect.SetTint(Color.white);
            }

            // The fields are passed back through Set, so values from an earlier external Set call
            // survive and timeSinceSet restarts here.
            Set(iterations, downRes, tint, destroyAfterSeconds);
        }
    }

    private IEnumerator UpdateEffect()
    {
        for (; ; )
        {
            yield return null;
            // t is not clamped, but Mathf.Lerp and Color.Lerp clamp it, so once t passes 1 the
            // effects stay at their targets.
            var t = (Time.time - timeSinceStart) / SmoothSeconds;
            if (blurEffect)
            {
                var iter = Mathf.Lerp(0.0f, iterations, t);
                var res = Mathf.Lerp(0.0f, downRes, t);
                // The casts truncate: with 3 iterations and t = 0.5 the blur gets 1 iteration, not
                // 2.
                blurEffect.Set((int)iter, (int)res);
            }
            if (tintEffect)
            {
                var col = Color.Lerp(Color.white, tint, t);
                tintEffect.SetTint(col);
            }
            if (t > 1.0f)
            {
                // Holds full strength until the fade-out window opens; a later Set keeps pushing
                // that moment back.
                while (Time.time - timeSinceSet < destroyAfterSeconds - SmoothSeconds)
                {
                    yield return null;
                }

                bool bRestart = false;
                float lastImpactToBaseT = 0.0f;
                for (; ; )
                {
                    yield return null;
                    // Runs from 0 at timeSinceSet + destroyAfterSeconds - SmoothSeconds to 1 at
                    // timeSinceSet + destroyAfterSeconds.
                    var impactToBaseT = (Time.time - timeSinceSet - (destroyAfterSeconds - SmoothSeconds)) / SmoothSeconds;
                    if (impactToBaseT > 1.0f)
                    {
                        break;
                    }
                    else if (Time.time - timeSinceSet < destroyAfterSeconds - SmoothSeconds)
                    {
                        // If the fade-out reached 0.4, strength is 0.6, so timeSinceStart becomes
                        // now - 0.3 and the next t is 0.6. The fade-in resumes from that same
                        // level.
                        timeSinceStart = Time.time - SmoothSeconds * (1.0f - lastImpactToBaseT);
                        bRestart = true;
                        break;
                    }
                    lastImpactToBaseT = impactToBaseT;

                    if (blurEffect)
                    {
                        var iter = Mathf.Lerp(iterations, 0.0f, impactToBaseT);
                        var res = Mathf.Lerp(downRes, 0.0f, impactToBaseT);
                        blurEffect.Set((int)iter, (int)res);
                    }
                    if (tintEffect)
                    {
                        var col = Color.Lerp(tint, Color.white, impactToBaseT);
                        tintEffect.SetTint(col);
                    }
                }

                if (!bRestart)
                {
                    break;
                }
            }
        }

        // Removes only this component, and its OnDestroy then removes both effects.
        Destroy(this);
    }

    public void Set(int iterations, int downRes, Color tint, float destroyAfterSeconds)
    {
        this.iterations = iterations;
        this.downRes = downRes;
        this.tint = tint;
        this.destroyAfterSeconds = destroyAfterSeconds;
        timeSinceSet = Time.time;
        // Only one coroutine ever runs; later calls just change the values and the deadline it
        // reads.
        if (updateCoroutine == null)
        {
            updateCoroutine = StartCoroutine(UpdateEffect());
        }
    }

    private void OnDestroy()
    {
        if (blurEffect)
        {
            Destroy(blurEffect);
        }
        if (tintEffect)
        {
            Destroy(tintEffect);
        }
    }
}
