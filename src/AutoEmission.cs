using UnityEngine;

public class AutoEmission : MonoBehaviour
{
    public MeshRenderer emissionMesh;

    public int materialIndex;

    private Material mat;

    public bool checkBill;

    private void Update()
    {
        // Re-evaluates day or night every 50th frame rather than every frame.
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
        if ((bool)emissionMesh)
        {
            // The material is cached only from the day path, so night emission does nothing until
            // a daytime check has run once.
            if (!(bool)mat)
            {
                mat = emissionMesh.sharedMaterials[materialIndex];
                emissionMesh.sharedMaterials[materialIndex] = mat;
            }
            mat.DisableKeyword("_EMISSION");
        }
    }

    private void OnNightTime()
    {
        if ((bool)emissionMesh && (bool)mat)
        {
            // With checkBill set, an unpaid electric bill keeps emission off at night.
            if (!checkBill || !BillsManager.instance.HasElectricBill())
            {
                mat.EnableKeyword("_EMISSION");
            }
        }
    }
}
