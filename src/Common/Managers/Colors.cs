/*
 * Holds fixed colours as static read-only fields, each built from byte channels and stored as a
 * Unity Color.
 */
using UnityEngine;

namespace Common.Managers
{
/// <summary>
/// Shared UI colours, given as 0 to 255 channel values.
/// </summary>
public static class Colors
{
    /// <summary>
    /// Color32 converts implicitly to Color, dividing each channel by 255, so 67 becomes about
    /// 0.263 and alpha 255 becomes fully opaque 1.
    /// </summary>
    static public readonly Color ModificationBlueImproved = new Color32(67, 217, 236, 255);
    static public readonly Color ModificationGrayNotAvailable = new Color32(81, 81, 81, 255);
    static public readonly Color ManOrangeVirus = new Color32(255, 186, 58, 255);
    static public readonly Color ManBlueInfected = new Color32(127, 235, 231, 255);
    static public readonly Color ManRedHealth = new Color32(255, 49, 49, 255);
}
}
