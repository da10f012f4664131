/*
 * Base component for UI panels. It tags each panel with a Type and popup flags, and
 * RequireComponent keeps a SetPanelBounds on the same object.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(SetPanelBounds))]
public class Panel : MonoBehaviour {
    /// <summary>
    /// None is 0 and the other values step by tens.
    /// </summary>
    public enum Type {
        None,
        Game = 10,
        Dead = 20,
        First = 30,
        Tutorial = 40,
        Rate = 50,
        Settings = 60,
        Revive = 70,
        Screenshot = 80,
        Skins = 90,
        SkinUnlock = 100,
        ConnectionLost = 110,
        SkillPopup = 120,
        WatchSkinAdPanel = 130,
        TrySkinPanel = 140,
        LockUI = 150
    }

    public Type panelType;
    public bool isAlwaysPopup;
    /// <summary>
    /// Hidden from the Inspector, unlike isAlwaysPopup, so it is only set from code.
    /// </summary>
    [HideInInspector]
    public bool isCurrentlyPopup;

    public GameObject filterImage;
}
