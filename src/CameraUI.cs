/*
 * Drives an in-game photo camera. ssCamera renders into a RenderTexture shown on a RawImage, and
 * the texture resolution is divided by downgrade. Space copies the current frame into a shared
 * static gallery list, and the scroll wheel zooms by changing the field of view.
 */
using System.Collections.Generic;
using Group3d.Notifications;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class CameraUI : MonoBehaviour
{ 
    private void OnEnable()
    {
        CameraUI.instance = this;
        if (UpgradeManager.instance)
        {
            // A higher upgrade level gives a smaller divisor; for example, level 4 gives downgrade
            // 5 and a 384x216 texture.
            downgrade = 9 - UpgradeManager.instance.GetUpgradeLevel("Camera Quality");
        }
        else
        {
            // Without an upgrade manager, the stored value is used, with 8 as the default, which
            // gives 240x135.
            downgrade = PlayerPrefs.GetInt("Camera Quality", 8);
        }
        // A new texture is made on every enable; OnDisable destroys it.
        this.renderTexture = new RenderTexture(1920/downgrade, 1080/downgrade, 0);
        this.renderTexture.depthStencilFormat = GraphicsFormat.D16_UNorm;
        this.rawImage.texture = this.renderTexture;
        this.ssCamera.enabled = true;
        this.ssCamera.targetTexture = this.renderTexture;
    }
    /// <summary>
    /// Frees the texture made in OnEnable and stores downgrade, so a later enable without an
    /// upgrade manager keeps the same resolution.
    /// </summary>
    private void OnDisable()
    {
        this.ssCamera.enabled = false;
        Destroy(this.renderTexture);
        PlayerPrefs.SetInt("Camera Quality", downgrade);
    }
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            this.Save();
        }

        if (Input.GetAxis("Mouse ScrollWheel") != 0)
        {
            // Scrolling up narrows the view; for example, FOV 60 with a scroll of 0.1 becomes 59,
            // clamped to 30 to 110.
            ssCamera.fieldOfView -= Input.GetAxis("Mouse ScrollWheel") * 10;
            ssCamera.fieldOfView = Mathf.Clamp(ssCamera.fieldOfView, 30, 110);
        }
    }

    /// <summary>
    /// The snapshot is a new Texture2D held in the static list, so it lasts beyond this component.
    /// </summary>
    public void Save()
    {
        Texture2D snapshot = this.renderTexture.toTexture2D();
        CameraUI.savedImages.Add(snapshot);
        SoundManager.instance.PlaySound(SoundManager.SoundType.CameraShoot);
        Notifications.Send(LocalizationSettings.StringDatabase.GetLocalizedString("UI", "Saved to Gallery", null, FallbackBehavior.UseProjectSettings, System.Array.Empty<object>()), NotificationType.Normal);
    }
    
    public static List<Texture2D> savedImages = new List<Texture2D>();
    public static CameraUI instance;
    public RawImage rawImage;
    private RenderTexture renderTexture;
    public Camera ssCamera;
    public int downgrade = 5;
}
