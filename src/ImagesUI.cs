/*
 * Lists every saved camera image as a clickable thumbnail, rebuilt on each enable and after each
 * deletion. When a callback is set, a click passes the texture to onImageClick and closes the
 * panel; otherwise it shows the image in the preview. A second click removes the image from
 * CameraUI.savedImages.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class ImagesUI : MonoBehaviour
{
    #region Public References

    public Transform content;
    public GameObject uiObject;

    public RawImage previewImage;
    public GameObject noImageTextObject;

    #endregion

    public Action<Texture2D> onImageClick;

    void OnEnable()
    {
        Refresh();
    }

    private void OnDisable()
    {
        // Clearing the callback on close means picking mode lasts for one opening only.
        onImageClick = null;
    }

    void Refresh()
    {
        Extents.Clear(content);

        foreach (Texture2D t2d in CameraUI.savedImages)
        {
            GameObject go = Instantiate(uiObject, content);
            go.GetComponent<UIContent>().rawImage.texture = t2d;

            go.GetComponent<UIContent>().onClickEvent.AddListener(() =>
            {
                SoundManager.instance.PlaySound(SoundManager.SoundType.UIClick, 1f);

                if (onImageClick != null)
                {
                    onImageClick(t2d);
                    gameObject.SetActive(false);
                }
                else
                {
                    previewImage.texture = t2d;
                    previewImage.gameObject.SetActive(true);
                }
            });

            go.GetComponent<UIContent>().onSecondClickEvent.AddListener(() =>
            {
                if (Debug.isDebugBuild)
                    Debug.Log("Deleted");

                CameraUI.savedImages.Remove(t2d);

                Refresh();
            });
        }

        noImageTextObject.SetActive((CameraUI.savedImages.Count<=0));
    }
}
