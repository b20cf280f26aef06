/*
 * Holds an abstract DeveloperMenuBase root and its menu subclasses, most of which declare no
 * members, plus one working helper, DeveloperMenuTest_DebugOverlay. The helper runs a coroutine
 * that rescans the scene every 0.3 seconds and gives chosen renderers a single coloured overlay
 * material, restoring their originals when they stop qualifying. The original materials live in
 * one dictionary that both the coroutine and Stop use. Start must come before Stop, because Stop
 * does nothing unless the coroutine handle is set. Repeated Start calls do not launch a second
 * loop.
 */
using HawkNetworking;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Common root type for every developer menu class in this file.
/// </summary>
public abstract class DeveloperMenuBase
{
}

/// <summary>
/// Separate base for menus tied to a player controller; DeveloperMenuPlayerController derives from
/// it.
/// </summary>
public abstract class DeveloperMenuBasePlayerController : DeveloperMenuBase
{

}

#region Menu Implementations

public class DeveloperMenuAchievement : DeveloperMenuBase 
{

}

public class DeveloperMenuActiveMissions : DeveloperMenuBase
{

}

public class DeveloperMenuAllMissions : DeveloperMenuBase
{

}

public class DeveloperMenuDayNightCycle : DeveloperMenuBase 
{
    
}

public class DeveloperMenuJob : DeveloperMenuBase
{

}

public class DeveloperMenuJobJobDispensor : DeveloperMenuBase
{

}

public class DeveloperMenuMain : DeveloperMenuBase
{

}

public class DeveloperMenuMission : DeveloperMenuBase 
{

}

public class DeveloperMenuMissionDataMenu : DeveloperMenuBase
{

}

public class DeveloperMenuObjectManager : DeveloperMenuBase
{

}

public class DeveloperMenuObjectManagerMenu : DeveloperMenuBase
{

}

public class DeveloperMenuPet : DeveloperMenuBase
{

}

public class DeveloperMenuPhysics : DeveloperMenuBase
{

}

public class DeveloperMenuPlayers : DeveloperMenuBase
{

}

public class DeveloperMenuPlayerController : DeveloperMenuBasePlayerController
{

}

public class DeveloperMenuPropSpawner : DeveloperMenuBase
{

}

public class DeveloperMenuPropSpawnerMenu : DeveloperMenuBase
{
 
}

public class DeveloperMenuSceneLoader : DeveloperMenuBase
{

}

public class DeveloperMenuTelephone : DeveloperMenuBase 
{

}

public class DeveloperMenuTeleport : DeveloperMenuBase
{

}

public class DeveloperMenuTeleportMenu : DeveloperMenuBase
{

}

public class DeveloperMenuTeleportPresent : DeveloperMenuBase
{

}

internal class DeveloperMenuTest_DebugOverlay
{
    /// <summary>
    /// Types whose scene instances are scanned for child renderers; the constructor falls back to
    /// MonoBehaviour when none are given.
    /// </summary>
    Type[] debugDrawTypes;
    /// <summary>
    /// Decides per renderer whether the overlay should be applied, checked again on every scan.
    /// </summary>
    Func<Renderer, bool> isDebugOn;
    Func<Renderer, Color> getColor;

    Material debugOverlayMaterial;
    /// <summary>
    /// Cached ID of the shader property that the overlay colour is written to through each
    /// renderer's property block.
    /// </summary>
    public static int ShaderProperty_DebugColor = Shader.PropertyToID("_DebugColor");
    /// <summary>
    /// Maps each overlaid renderer to its original shared materials; a key being present means the
    /// overlay is currently applied, and Stop restores from these values.
    /// </summary>
    Dictionary<Renderer, Material[]> ovelayRenderersPreviousMat = new Dictionary<Renderer, Material[]>();
    /// <summary>
    /// Non-null exactly while the scan loop is running; Start and Stop use it as their guard.
    /// </summary>
    Coroutine debugOverlayCoroutine;

    /// <summary>
    /// Null callbacks get defaults: every renderer qualifies, and the colour is random with any
    /// hue, full saturation and brightness between 0.5 and 1.
    /// </summary>
    public DeveloperMenuTest_DebugOverlay(Shader shader, Func<Renderer, bool> isDebugOn, Func<Renderer, Color> getColor, params Type[] debugDrawTypes)
    {
        debugOverlayMaterial = new Material(shader);
        this.debugDrawTypes = debugDrawTypes;
        if (isDebugOn == null)
        {
            isDebugOn = (x) => { return true; };
        }

        if (getColor == null)
        {
            getColor = (x) => { return UnityEngine.Random.ColorHSV(0f, 1f, 1f, 1f, 0.5f, 1f); };
        }

        this.isDebugOn = isDebugOn;
        this.getColor = getColor;

        if (this.debugDrawTypes == null || this.debugDrawTypes.Length == 0)
        {
            // With no types given, the scan covers every MonoBehaviour found in the scene.
            this.debugDrawTypes = new System.Type[1] { typeof(MonoBehaviour) };
        }
    }

    public void Start()
    {
        if (debugOverlayCoroutine != null)
            return;

        // Hosted on NetworkCoroutine.Instance because this helper is not itself a MonoBehaviour
        // and cannot run coroutines.
        debugOverlayCoroutine = NetworkCoroutine.Instance.StartCoroutine(UpdateDebugOverlay());
    }


    public void Stop()
    {
        if (debugOverlayCoroutine == null)
            return;

        // Reset 
        foreach (var ovelayRenderItem in ovelayRenderersPreviousMat)
        {
            // Unity's bool check skips renderers destroyed since they were overlaid.
            if (ovelayRenderItem.Key)
                ovelayRenderItem.Key.sharedMaterials = ovelayRenderItem.Value;
        }

        // Cleared so the next Start captures fresh originals instead of reusing stale ones.
        ovelayRenderersPreviousMat.Clear();

        NetworkCoroutine.Instance.StopCoroutine(debugOverlayCoroutine);
        debugOverlayCoroutine = null;
    }

    private IEnumerator UpdateDebugOverlay()
    {
        // One WaitForSeconds is reused for every pass, so no new wait object is allocated each
        // loop.
        var delay = new WaitForSeconds(0.3f);

        List<Renderer> renderersCache = new List<Renderer>(); // only used for caching, never touch outside of used block

        while (true)
        {
            yield return delay;



            foreach (var debugDrawType in debugDrawTypes)
            {
                // A renderer under several matching objects is visited more than once, but the
                // dictionary check below overlays it only once.
                foreach (var found in GameObject.FindObjectsOfType(debugDrawType))
                {
                    // Dont care what type, just need the trans
                    var trans = (MonoBehaviour)found;

                    renderersCache.Clear();
                    trans.GetComponentsInChildren(renderersCache);

                    foreach (var renderer in renderersCache)
                    {
                        // is this one we want turned on
                        if (isDebugOn.Invoke(renderer))
                        {
                            // Originals are saved only on the first match; saving again would
                            // record the overlay material as the original.
                            if (!ovelayRenderersPreviousMat.ContainsKey(renderer))
                            {
                                ovelayRenderersPreviousMat[renderer] = renderer.sharedMaterials;

                                // Fills every slot with the overlay material, so a renderer with 3
                                // materials gets 3 overlay slots and keeps its submesh count.
                                var mats = renderer.sharedMaterials;
                                for (int i = 0; i < mats.Length; i++)
                                {
                                    mats[i] = debugOverlayMaterial;
                                }

                                var batts = new MaterialPropertyBlock();
                                // Reads the existing block first so other per-renderer properties
                                // survive alongside the added colour.
                                renderer.GetPropertyBlock(batts);

                                // The colour is picked once when the overlay is applied, so a
                                // random default stays fixed until the overlay is removed.
                                var debugColor = getColor.Invoke(renderer);
                                batts.SetColor(ShaderProperty_DebugColor, debugColor);
                                renderer.SetPropertyBlock(batts);

                                renderer.sharedMaterials = mats;
                            }
                        }
                        else // turn off debug overlay if its present
                        {
                            // Removing the entry lets the renderer be overlaid again, with a new
                            // colour, if the predicate turns true later.
                            if (ovelayRenderersPreviousMat.TryGetValue(renderer, out var oldMaterial))
                            {
                                // put old material back
                                renderer.sharedMaterials = oldMaterial;
                                ovelayRenderersPreviousMat.Remove(renderer);
                            }
                        }
                    }
                }

            }
        }
    }

}

public class DeveloperMenuTest : DeveloperMenuBase
{
    /// <summary>
    /// Static, so every DeveloperMenuTest instance shares one overlay helper.
    /// </summary>
    static DeveloperMenuTest_DebugOverlay debugOverlay;

}


public class DeveloperMenuUI : DeveloperMenuBase
{
    bool bMinimapVisible = true;
}

public class DeveloperMenuVehicleSpawner : DeveloperMenuBase
{

}

public class DeveloperMenuVehicleSpawnerMenu : DeveloperMenuBase
{

}

internal class DeveloperMenuWardrobe : DeveloperMenuBase
{

}

public class DeveloperMenuWeather : DeveloperMenuBase 
{

}

public class DeveloperMenuWorld : DeveloperMenuBase
{

}
#endregion
