// Stand-in for the Easy Build System package's singleton base: Instance is the scene's component of
// the type, found when first asked for (and again after it is destroyed).
using UnityEngine;

namespace EasyBuildSystem.Features.Runtime.Bases
{
    public class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<T>();
                }
                return instance;
            }
        }
    }
}
