// Stand-in for the Enviro sky package's sky component (EnviroSky), for its night flag, which
// follows the day clock of EnviroSkyMgr.
using UnityEngine;

public class EnviroSky : MonoBehaviour
{
    public static EnviroSky instance;

    public bool isNight => EnviroSkyMgr.instance != null && EnviroSkyMgr.instance.IsNight();

    private void Awake()
    {
        instance = this;
    }
}
