/*
 * Lets the player cycle the default skin color in a preview. The saved color id tints the Spine
 * body and mouth slots, the hammer graphic and a UI image, and the next and previous handlers wrap
 * around humanColorList and save the new id. mouthColorList is indexed with the same id, so it
 * must be at least as long as humanColorList.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Spine;
using Spine.Unity;

public class ColorSelector : MonoBehaviour
{
    private int colorId;
    public Image bodyColor;
    public SkeletonGraphic skinAnimation;
    public SkeletonGraphic hammerAnimation;
    private Slot bodySlot, mouthSlot;
    private void OnEnable()
    {
        StartCoroutine(Starter());
    }
    private IEnumerator Starter()
    {
        // The Spine skeleton may not exist yet when the object is enabled, so this waits until it
        // does, plus one extra frame, before looking up slots.
        yield return new WaitWhile(() => skinAnimation.Skeleton == null);
        yield return null;
        bodySlot = skinAnimation.Skeleton.FindSlot("body");
        mouthSlot = skinAnimation.Skeleton.FindSlot("attack_mouth_f0");
        colorId = SaveManager.Instance.state.defaultSkinColorId;

        bodySlot.SetColor(GameManager.Instance.humanColorList[SaveManager.Instance.state.defaultSkinColorId]);
        mouthSlot.SetColor(GameManager.Instance.mouthColorList[SaveManager.Instance.state.defaultSkinColorId]);
        hammerAnimation.color = GameManager.Instance.humanColorList[SaveManager.Instance.state.defaultSkinColorId];
        bodyColor.color = GameManager.Instance.humanColorList[SaveManager.Instance.state.defaultSkinColorId];

    }
    /// <summary>
    /// Wraps from the last index to 0; for example, with 4 colors id 3 becomes 0. Starter must have
    /// cached bodySlot and mouthSlot first, since they are only assigned there.
    /// </summary>
    public void GetNextColor()
    {
        if (colorId == GameManager.Instance.humanColorList.Count - 1)
        {
            colorId = 0;
        }
        else
        {
            colorId++;
        }

        SaveManager.Instance.SetDefaultSkinColor(colorId);
        bodySlot.SetColor(GameManager.Instance.humanColorList[colorId]);
        mouthSlot.SetColor(GameManager.Instance.mouthColorList[colorId]);
        // The hammer reads the id back from SaveManager's state rather than from colorId.
        hammerAnimation.color = GameManager.Instance.humanColorList[SaveManager.Instance.state.defaultSkinColorId];
        bodyColor.color = GameManager.Instance.humanColorList[colorId];
    }
    public void GetPrevColor()
    {
        // Wraps from 0 to the last index.
        if (colorId == 0)
        {
            colorId = GameManager.Instance.humanColorList.Count - 1;
        }
        else
        {
            colorId--;
        }

        SaveManager.Instance.SetDefaultSkinColor(colorId);
        bodySlot.SetColor(GameManager.Instance.humanColorList[colorId]);
        mouthSlot.SetColor(GameManager.Instance.mouthColorList[colorId]);
        hammerAnimation.color = GameManager.Instance.humanColorList[SaveManager.Instance.state.defaultSkinColorId];
        bodyColor.color = GameManager.Instance.humanColorList[colorId];
    }
}
