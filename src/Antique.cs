/*
 * Registers each antique in a shared static list and photographs it from a few angles. While its
 * on-sale marker is active during daytime, it periodically asks the buyer manager for a buyer.
 * Awake starts a coroutine that places a temporary camera beside the object, renders several shots
 * into a render texture while orbiting it, and then destroys the camera and texture. OnDestroy
 * removes the entry and releases any leftover camera, texture and photos.
 */
using System.Collections;
using System.Collections.Generic;
using EasyBuildSystem.Features.Runtime.Buildings.Part;
using MTAssets.EasyMinimapSystem;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class Antique : MonoBehaviour
{
    public static List<Antique> antiques = new List<Antique>();
    public int price = 500;
    public MinimapItem minimapItem;
    public static string[] headerArray = new string[] {
        "AntiqueSaleHeader_1",
        "AntiqueSaleHeader_2",
    };
    public bool ownedByPlayer;
    public Rigidbody rb;
    public List<Texture2D> images = new List<Texture2D>();
    public GameObject onSaleVisualObject;
    private float lastBuyerSpawnTime;
    private float npcDelay = 30;
    private Camera photoCamera;
    private RenderTexture photoTexture;
    private void Awake() {
        rb = GetComponent<Rigidbody>();
        antiques.Add(this);
        StartCoroutine(TakeCarPhotos());
    }
    IEnumerator TakeCarPhotos()
    {
        Camera cam = photoCamera = new GameObject("Cam for ss").AddComponent<Camera>();
        cam.transform.position = transform.position + Vector3.up * 0.5f + transform.right * 3f;
        cam.transform.LookAt(transform, Vector3.up);
        cam.GetUniversalAdditionalCameraData().SetRenderer(1);
        RenderTexture rt = photoTexture = new RenderTexture(500, 400, 24);
        yield return new WaitForSeconds(1f);
        // Integer Random.Range excludes the upper bound, so rng is 2, 3 or 4, and the integer
        // division gives 180, 120 or 90 degrees: a full circle split across the shots.
        int rng = Random.Range(2, 5);
        float rotateDegree = 360 / rng;
        for (int i = 0; i < rng; i++)
        {
            cam.targetTexture = rt;
            cam.Render();
            Texture2D tx = rt.toTexture2D();
            images.Add(tx);
            cam.transform.RotateAround(this.transform.position, Vector3.up, rotateDegree);
            yield return new WaitForSeconds(0.5f);
        }
        Destroy(rt);
        Destroy(cam.gameObject);
    }
    private void OnDestroy() {
        antiques.Remove(this);
        // The photo camera and texture of an unfinished shoot, and the photos taken, go with the
        // antique.
        if (photoCamera)
        {
            Destroy(photoCamera.gameObject);
        }
        Destroy(photoTexture);
        foreach (Texture2D image in images)
        {
            Destroy(image);
        }
    }

    private void Update() {
        if (onSaleVisualObject.activeSelf && !EnviroSkyMgr.instance.IsNight() && Time.time > lastBuyerSpawnTime + npcDelay)
        {
            lastBuyerSpawnTime = Time.time;
            // The integer overload gives a whole number of seconds from 30 to 59 before the next
            // buyer request.
            npcDelay = Random.Range(30, 60);
            BuyerManager.instance.Get(this);
        }
    }
}
