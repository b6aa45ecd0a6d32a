/*
 * Tracks how dirty a set of decal patches is and shows it by setting each projector's fadeFactor
 * to the patch's dirtyness. Cleaning passes a world point to OnChanged, which lowers every patch
 * within 2 units. AllClear and GetAmount read the result, and NPC workers clear everything at once
 * through NPCInteract. On each enable, patches are collected if none were assigned, randomly set
 * clean or fully dirty, and old foam objects are destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

[System.Serializable]
public class DirtyRenderer
{
    public MeshRenderer targetMeshRenderers;
    public int targetMaterialIndex;
}
[System.Serializable]
public class Dirt
{
    public DecalProjector projector;

    [Range(0f, 1f)]
    public float dirtyness;

}
public class Dirtyness : MonoBehaviour, SUPERCharacter.NPCIInteractable
{
    public Dirt[] dirts;
    public bool random = true;
    public float decreaseRate = 0.015f;
    public bool dirtyOverTime;
    public List<GameObject> foamObjects = new List<GameObject>();
    private bool canTakeMoneyForClear;

    public bool CanTakeMoneyForClear { get => canTakeMoneyForClear; set => canTakeMoneyForClear = value; }

    Worker _assignedWorker;
    public Worker AssignedWorker { get => _assignedWorker; set => _assignedWorker = value; }

    /// <summary>
    /// Both lookups return the first live foam object in list order within 0.3 units, not the
    /// closest one; destroyed entries are skipped.
    /// </summary>
    public bool HasNearest(Vector3 p)
    {
        foreach (var f in foamObjects)
        {
            if (f && Vector3.Distance(p, f.transform.position) < 0.3f)
            {
                return true;
            }
        }
        return false;
    }
    public GameObject GetNearest(Vector3 p)
    {
        foreach (var f in foamObjects)
        {
            if (f && Vector3.Distance(p, f.transform.position) < 0.3f)
            {
                return f;
            }
        }
        return null;
    }
    public bool AllClear()
    {
        // 0.05 matches the snap-to-zero threshold in OnChanged, so a patch cleaned down to the
        // snap counts as clear.
        for (int i = 0; i < dirts.Length; i++)
        {
            if (dirts[i].dirtyness > 0.05f)
            {
                return false;
            }
        }
        return true;
    }
    private void OnEnable()
    {
        AssignedWorker = null;

        if (dirts.Length == 0)
        {
            List<Dirt> _dirts = new List<Dirt>();

            foreach (var d in GetComponentsInChildren<DecalProjector>())
            {
                Dirt dirt = new Dirt();
                dirt.projector = d;
                _dirts.Add(dirt);
            }
            dirts = _dirts.ToArray();
        }

        for (int i = 0; i < dirts.Length; i++)
        {
            if (random)
            {
                // Random.Range on ints excludes 100, so 0–49 give a clean patch and 50–99 a dirty
                // one, an even split.
                dirts[i].dirtyness = Random.Range(0, 100) < 50 ? 0 : 1;
                if (dirts[i].dirtyness > 0.5f) canTakeMoneyForClear = true;
            }
            // A patch's own position always falls within the 2-unit radius, so its fadeFactor
            // picks up the new value.
            OnChanged(dirts[i].projector.transform.position, false);
        }

        foreach (var f in foamObjects)
        {
            if (f)
                Destroy(f);
        }
        foamObjects.Clear();
    }

    private void Update()
    {
        if (dirtyOverTime)
        {
            for (int i = 0; i < dirts.Length; i++)
            {
                // A clean patch reaches full dirt in 200 seconds. The decal and the cap at 1 are
                // refreshed only every 60th frame, so dirtyness can run slightly over 1 between
                // refreshes.
                dirts[i].dirtyness += (Time.deltaTime * 0.005f);

                if (Time.frameCount % 60 == 0)
                    OnChanged(dirts[i].projector.transform.position, false);
            }
        }
    }
    public void SetAllDirty()
    {
        for (int i = 0; i < dirts.Length; i++)
        {
            dirts[i].dirtyness = 1;
            OnChanged(dirts[i].projector.transform.position, false);
        }
    }
    public void SetAllClear()
    {
        for (int i = 0; i < dirts.Length; i++)
        {
            dirts[i].dirtyness = 0;
            OnChanged(dirts[i].projector.transform.position, false);
        }
    }
    public float GetAmount()
    {
        float patchCount = dirts.Length;
        float dirtSum = 0;
        for (int i = 0; i < dirts.Length; i++)
        {
            dirtSum += dirts[i].dirtyness;
        }

        // Returns cleanliness, not dirt: 1 when all patches are clean and 0 when all are fully
        // dirty, so 4 patches summing to 1 give 0.75. With no patches InverseLerp gets equal
        // bounds and returns 0.
        return Mathf.InverseLerp(patchCount, 0, dirtSum);
    }

    public void OnChanged(Vector3 point, bool decrease, float multiplier = 0.5f)
    {
        for (int i = 0; i < dirts.Length; i++)
        {
            var dist = Vector3.Distance(point, dirts[i].projector.transform.position);
            if (dist < 2)
            {
                if (decrease)
                {
                    // Each cleaning step removes decreaseRate × multiplier × (Working Speed level
                    // + 1); with the defaults and level 1 that is 0.015 × 0.5 × 2 = 0.015.
                    dirts[i].dirtyness -= decreaseRate * multiplier * (UpgradeManager.instance.GetUpgradeLevel("Working Speed") + 1);
                }

                // Cleaned values under 0.05 snap to 0 so cleaning can finish, and values above 1
                // are capped.
                if (decrease && dirts[i].dirtyness < 0.05f)
                    dirts[i].dirtyness = 0;
                else if (dirts[i].dirtyness > 1)
                    dirts[i].dirtyness = 1;
                dirts[i].projector.fadeFactor = dirts[i].dirtyness;
            }
        }
    }

    public bool NPCCanInteract()
    {
        return !AllClear();
    }

    public void NPCInteract()
    {
        SetAllClear();
        AssignedWorker = null;
    }
}
