/*
 * Toggles the _EMISSION keyword on one shared material of a mesh, following the day and night
 * state of the sky manager. The check runs once every 50 frames.
 */
using UnityEngine;

public class AutoEmission : MonoBehaviour
{
    public MeshRenderer emissionMesh;

    public int materialIndex;

    private Material mat;

    public bool checkBill;

    private void Update()
    {
        if (Time.frameCount % 50 == 0)
        {
            if (EnviroSkyMgr.instance.IsNight())
            {
                OnNightTime();
            }
            else
            {
                OnDayTime();
            }
        }
    }

    private void OnDayTime()
    {
        if (emissionMesh)
        {
            if (!mat)
            {
                // Only the shared material is touched, so the keyword change shows on every
                // renderer that uses this material.
                mat = emissionMesh.sharedMaterials[materialIndex];
                emissionMesh.sharedMaterials[materialIndex] = mat;
            }
            mat.DisableKeyword("_EMISSION");
        }
    }

    private void OnNightTime()
    {
        if (emissionMesh)
        {
            if (!mat) mat = emissionMesh.sharedMaterials[materialIndex];
            // At night with checkBill set and an electric bill outstanding, the keyword is left
            // unchanged rather than disabled.
            if (!checkBill || !BillsManager.instance.HasElectricBill())
            {
                mat.EnableKeyword("_EMISSION");
            }
        }
    }
}
