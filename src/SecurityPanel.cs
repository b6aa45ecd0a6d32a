/*
 * Fills a grid of thumbnails with views from the security cameras each time the panel opens, and
 * shows one camera live in a larger view when a thumbnail is clicked. OnEnable pairs each camera
 * with a slot, gives it a fresh render texture and starts RenderOnce, which turns each camera on
 * briefly to capture a still thumbnail and then off again. Activate points a camera back at its
 * slot texture and keeps it on until Deactivate or OnDisable turns it off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.UI;

public class SecurityPanel : MonoBehaviour
{
    public List<CameraSlot> cameraSlots = new List<CameraSlot>();
    public GameObject playCameraPanel;
    public RawImage playRawImage;

    public GameObject noCameraInfoObject;

    /// <summary>
    /// Divides the 1920 by 1080 size of each render texture, giving 384 by 216.
    /// </summary>
    private int downgrade = 5;

    [System.Serializable]
    public class CameraSlot
    {
        public RenderTexture renderTexture;
        public RawImage rawImage;
        public SecurityCamera securityCamera;
    }

    private void OnEnable()
    {
        // Slots are built only once, from every RawImage under the second child, including
        // inactive ones.
        if (cameraSlots.Count <= 0)
        {
            foreach (var rawImage in transform.GetChild(1).GetComponentsInChildren<RawImage>(true))
            {
                var camSlot = new CameraSlot();
                camSlot.rawImage = rawImage;
                cameraSlots.Add(camSlot);
            }
        }

        noCameraInfoObject.SetActive(false);

        // With an electric bill pending, all thumbnails and the no-camera notice stay hidden and
        // no camera is started.
        if (BillsManager.instance.HasElectricBill()) 
        {
            foreach (var slot in cameraSlots)
            {
                slot.rawImage.gameObject.SetActive(false);
            }
            return;
        }

        // A capture still running from an earlier opening is stopped before a new one begins.
        StopAllCoroutines();
        StartCoroutine(RenderOnce());

        foreach (var slot in cameraSlots)
        {
            slot.rawImage.gameObject.SetActive(false);
        }

        var counter = 0;

        foreach (var camera in SecurityCamera.Cameras)
        {
            // Cameras beyond the number of slots get no thumbnail.
            if (cameraSlots.Count > counter)
            {
                var slot = cameraSlots[counter];

                // The slot's previous texture is released before it is replaced.
                if(slot.renderTexture != null)
                {
                    Destroy(slot.renderTexture);
                }

                slot.securityCamera = camera;
                slot.renderTexture = new RenderTexture(1920 / downgrade, 1080 / downgrade, 0);
                slot.renderTexture.depthStencilFormat = GraphicsFormat.D16_UNorm;
                slot.securityCamera.cam.targetTexture = slot.renderTexture;

                slot.rawImage.GetComponent<Button>().onClick.RemoveAllListeners();
                slot.rawImage.GetComponent<Button>().onClick.AddListener(() => { Activate(slot); });

                slot.rawImage.gameObject.SetActive(true);

                counter++;
            }
        }

        // The notice appears only when no camera received a slot.
        noCameraInfoObject.SetActive(counter <= 0);
    }

    private IEnumerator RenderOnce()
    {
        yield return new WaitForSeconds(0.25f);

        // Cameras are turned on one at a time, each for about a quarter second.
        foreach (var slot in cameraSlots)
        {
            if(slot.securityCamera)
            {
                slot.securityCamera.cam.gameObject.SetActive(true);
                yield return new WaitForEndOfFrame();

                // The thumbnail from the previous opening is destroyed before a new one replaces
                // it.
                if (slot.rawImage.texture is RenderTexture)
                {
                    Destroy(slot.rawImage.texture);
                }

                // The new texture only takes the size and format of the slot texture. The camera
                // renders into it for a quarter second and is then turned off, leaving that last
                // frame as the thumbnail while the slot texture stays free for the live view.
                var renderTextureRef = new RenderTexture(slot.renderTexture);
                slot.securityCamera.cam.targetTexture = renderTextureRef;
                slot.rawImage.texture = renderTextureRef;

                yield return new WaitForSeconds(0.25f);

                slot.securityCamera.cam.gameObject.SetActive(false);
            }
        }

        // Makes sure every slot camera ends up off once all thumbnails are taken.
        foreach (var slot in cameraSlots)
        {
            if (slot.securityCamera)
            {
                slot.securityCamera.cam.gameObject.SetActive(false);
            }
        }
    }

    private void Activate(CameraSlot slot)
    {
        current = slot;

        playRawImage.texture = slot.renderTexture;

        if (slot.securityCamera)
        {
            // RenderOnce left the camera aimed at the thumbnail texture, so it is pointed back at
            // the slot texture shown in the large view.
            slot.securityCamera.cam.targetTexture = slot.renderTexture;
            slot.securityCamera.cam.gameObject.SetActive(true);
        }

        playCameraPanel.SetActive(true);
    }

    private CameraSlot current;

    public void Deactivate()
    {
        if(current != null && current.securityCamera)
        {
            current.securityCamera.cam.gameObject.SetActive(false);
        }

        playCameraPanel.SetActive(false);
    }

    private void OnDisable()
    {
        foreach (var slot in cameraSlots)
        {
            if (slot.securityCamera)
            {
                slot.securityCamera.cam.gameObject.SetActive(false);
            }

            // The first Image on or under each thumbnail is enabled again.
            slot.rawImage.GetComponentInChildren<Image>(true).enabled = true;
        }

        playCameraPanel.SetActive(false);
    }
}
