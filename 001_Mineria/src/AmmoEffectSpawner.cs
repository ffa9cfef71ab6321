/*
 * Shows a pooled effect under a transform at a local offset, plays the "Alarm" sound and recycles
 * the effect 2.5 seconds later. A static flag per tile label of the offset blocks a second effect
 * at that label until the delayed recycle clears it.
 */
using System.Collections.Generic;
using UnityEngine;
using Mineria.Utils;
using SH.View;

public sealed class AmmoEffectSpawner
{
    /// <summary>
    /// Keyed only by the offset's label, so different transforms with the same offset share one
    /// flag.
    /// </summary>
    private static Dictionary<string, bool> _HeightAnimating = new Dictionary<string, bool>();

    public AmmoEffectSpawner()
    {
    }

    public static void PlayEffectAt(Transform trans, Vector3 posOffset, bool lookTarget)
    {
        string key = CoordinateConverter.TileLabel(posOffset);
        bool ret = false;
        if(!_HeightAnimating.TryGetValue(key, out ret))
        {
            _HeightAnimating.Add(key, ret);
        }
        if(!ret)
        {
            var go = AmmoEmitter.AmmoPool.Get(!lookTarget ? StringTable.Get2(1990629051) : StringTable.Get2(1990629010), trans);
            go.transform.parent = trans;
            go.transform.localPosition = posOffset;
            _HeightAnimating[key] = true;
            Mineria.Audio.AudioManager.PlaySound("Alarm");
            UpdateManager.BeginInvoke(()=>
                             {
                AmmoEmitter.AmmoPool.Recycle(!lookTarget ? StringTable.Get2(1990629051) : StringTable.Get2(1990629010), go);
                _HeightAnimating[key] = false;
            }, 2.5f);
        }
    }
    
    public static void ClearSpawned()
    {
        _HeightAnimating.Clear();
    }
}
