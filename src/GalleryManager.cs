/*
 * Singleton, set in Awake, holding the inspector list of gallery cars; GetGalleryCar returns the
 * first entry whose carName matches, or null.
 */
using UnityEngine;

public class GalleryManager : MonoBehaviour
{
    public static GalleryManager instance;
    [System.Serializable]
    public class GalleryCar
    {
        public CarStatus spawnObject;
    }
    public GalleryCar[] galleryCars;

    public GalleryCar GetGalleryCar(string carName)
    {
        for (int i = 0; i < galleryCars.Length; i++)
        {
            if (galleryCars[i].spawnObject.carName == carName)
            {
                return galleryCars[i];
            }
        }
        return null;
    }

    private void Awake()
    {
        instance = this;
    }
}
