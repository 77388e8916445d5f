/*
 * Renders one screenshot through a dedicated camera and hands it back as a sprite. CaptureScreen
 * hides or relayers the excluded objects, points the chosen canvases at the capture camera, stores
 * the callback and raises a flag. The next LateUpdate does the render, undoes every change and
 * then invokes the callback. The three cache collections carry the state between those two steps:
 * original layers, UI objects that were switched off, and original canvas cameras. A second
 * CaptureScreen before LateUpdate replaces the callback but keeps the originals recorded by the
 * first, because each cache keeps only the first value per object.
 */
using UnityEngine;
using UnityEngine.UI;
using MelleVel.Extensions;

using System;
using System.Collections.Generic;

namespace MelleVel.Scenes.Game.Controllers
{
    public class CaptureController : MonoBehaviour
{
    public Image[] Wiz;
    public Image[] Logos;
    public GameObject Container;
    public Camera CaptureCamera;

    /// <summary>
    /// Read and cleared in LateUpdate; setting it directly captures with no exclusions and no
    /// canvas changes.
    /// </summary>
    public bool TakeScreenshot;

    public Action<Sprite> CompleteCallBack;

    protected string IgnoreLayerName = "Screen Capture Ignore";
    protected Dictionary<GameObject, int> CachedLayers = new Dictionary<GameObject, int>();
    protected List<GameObject> CachedDisabled = new List<GameObject>();
    protected Dictionary<Canvas, Camera> CachedCanvas = new Dictionary<Canvas, Camera>();

    public void OnEnable()
    {
        Container.gameObject.SetActive(false);
    }

    public void LateUpdate()
    {
        if (TakeScreenshot)
        {
            // Cleared first so one request produces exactly one capture.
            TakeScreenshot = false;

            SetupLayout();
            SetupCamera();
            Container.gameObject.SetActive(true);

            int width = CaptureCamera.pixelWidth;
            int height = CaptureCamera.pixelHeight;

            RenderTexture tmpRT = new RenderTexture(width, height,24);
            tmpRT.Create();

            CaptureCamera.targetTexture = tmpRT;
            // ReadPixels copies from RenderTexture.active, so the texture must be made active
            // before the read.
            RenderTexture.active = tmpRT;

            // RGB24 drops alpha; no mipmaps, linear colour space.
            Texture2D Tex2D = new Texture2D(width, height, TextureFormat.RGB24, false,true);
            CaptureCamera.Render();
            Tex2D.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            Tex2D.Apply();

            // Detached from both camera and active slot before the texture is destroyed, so
            // neither refers to a destroyed texture.
            CaptureCamera.targetTexture = null;
            RenderTexture.active = null;
            Destroy(tmpRT);

            // Restoration happens before the callback, so the callback sees the scene as it was
            // before the capture.
            ReleaseDependents();
            Container.gameObject.SetActive(false);

            Sprite screenSprite = CreateSprite(Tex2D);
            ReportComplete(screenSprite);
        }
    }

    #region  Public
    public void CaptureScreen(Action<Sprite> completeCallBack, Transform[] excludeTransforms = null, Canvas[] includeCanvas = null)
    {
        ProcessDependents(excludeTransforms);
        ProcessCanvas(includeCanvas);

        CompleteCallBack = completeCallBack;
        TakeScreenshot = true;
    }
    #endregion

    protected void SetupLayout()
    {
        // The integer Random.Range excludes its upper bound, so exactly one image in each array
        // stays active; an empty array gives index 0 and its loop does nothing.
        int wizIndex = UnityEngine.Random.Range(0, Wiz.Length);
        int logoIndex = UnityEngine.Random.Range(0, Logos.Length);

        for (int i = 0; i < Wiz.Length; i++)
        {
            Wiz[i].gameObject.SetActive(i == wizIndex);
        }

        for (int i = 0; i < Logos.Length; i++)
        {
            Logos[i].gameObject.SetActive(i == logoIndex);
        }
    }

    protected void SetupCamera()
    {
        float height = Screen.height;
        float width = Screen.width;

        float constHeight = 905 / 1000.0f;
        // Half-height is 0.905 * sqrt(32) ≈ 5.12 divided by the aspect, which keeps the half-width
        // (size * aspect) near 5.12. For example, 1920x1080 gives 5.12 / 1.778 ≈ 2.88, and
        // 1080x1920 gives 5.12 / 0.5625 ≈ 9.10.
        CaptureCamera.orthographicSize = constHeight * new Vector3(-4, 0, 4).magnitude / (width / height);
    }

    protected Sprite CreateSprite(Texture2D Tex2D)
    {
        var result = Extensions.UnityExtensions.CreateSprite(Tex2D, new Rect(0, 0, Tex2D.width, Tex2D.height), new Vector2(0.5f, 0.5f));
        return result;
    }

    protected void ReportComplete(Sprite screenSprite)
    {
        if (CompleteCallBack != null && screenSprite != null)
        {
            CompleteCallBack.Invoke(screenSprite);
        }
        // Cleared even when nothing was invoked, so a stale callback never fires on a later
        // capture.
        CompleteCallBack = null;
    }

    protected void CacheLayer(Transform transform, int layer)
    {
        // Only the first layer is kept, so a repeated request does not record the ignore layer as
        // the original.
        if (!CachedLayers.ContainsKey(transform.gameObject))
        {
            CachedLayers[transform.gameObject] = layer;
        }
    }

    protected void ChangeLayer(Transform transform, int layer)
    {
        transform.gameObject.layer = layer;
    }

    protected void CacheDisable(RectTransform rectTransform)
    {
        // Only active objects are recorded, so the restore step never turns on something that was
        // hidden already.
        if (rectTransform.gameObject.activeInHierarchy)
        {
            CachedDisabled.Add(rectTransform.gameObject);
            rectTransform.gameObject.SetActive(false);
        }
    }

    protected void ProcessDependents(Transform[] ExcludeTransform)
    {
        if (ExcludeTransform == null)
        {
            return;
        }

        int elementsCount = 0, layerElementsCount = 0;
        int layer = LayerMask.NameToLayer(IgnoreLayerName);

        for (int i = 0; i < ExcludeTransform.Length; i++)
        {
            if (ExcludeTransform[i] == null)
            {
                continue;
            }

            // UI elements are switched off. Any other transform has its whole subtree, root
            // included, moved onto the ignore layer.
            if (ExcludeTransform[i] is RectTransform)
            {
                CacheDisable(ExcludeTransform[i] as RectTransform);
                elementsCount++;
            }
            else
            {
                Transform[] parts = ExcludeTransform[i].GetComponentsInChildren<Transform>();
                for (int n = 0; n < parts.Length; n++)
                {
                    if (parts[n] == null)
                    {
                        continue;
                    }

                    CacheLayer(parts[n], parts[n].gameObject.layer);
                    ChangeLayer(parts[n], layer);
                    layerElementsCount++;
                }
            }
        }
    }

    protected void ProcessCanvas(Canvas[] IncludeCanvas)
    {
        if (IncludeCanvas == null)
        {
            return;
        }

        int n = 0;
        for (int i = 0; i < IncludeCanvas.Length; i++)
        {
            if (IncludeCanvas[i] == null)
            {
                continue;
            }

            // The camera stored is the one from before the first redirect, so a later request
            // cannot record CaptureCamera as the original.
            if (!CachedCanvas.ContainsKey(IncludeCanvas[i]))
            {
                CachedCanvas.Add(IncludeCanvas[i], IncludeCanvas[i].worldCamera);
            }

            IncludeCanvas[i].worldCamera = CaptureCamera;
            n++;
        }
    }

    protected void ReleaseDependents()
    {
        int elementsCount = 0, layerElementsCount = 0, canvasElements = 0;

        foreach (var pair in CachedLayers)
        {
            if (pair.Key != null)
            {
                ChangeLayer(pair.Key.transform, pair.Value);
                layerElementsCount++;
            }
        }

        for (int i = 0; i < CachedDisabled.Count; i++)
        {
            if (CachedDisabled[i] != null)
            {
                CachedDisabled[i].gameObject.SetActive(true);
                elementsCount++;
            }
        }

        foreach (var pair in CachedCanvas)
        {
            if (pair.Key != null)
            {
                pair.Key.worldCamera = pair.Value;
                canvasElements++;
            }
        }

        // Emptied so the next capture starts with no leftover restorations.
        CachedLayers.Clear();
        CachedDisabled.Clear();
        CachedCanvas.Clear();
    }
    }
}
