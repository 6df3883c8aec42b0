/*
 * Stores one event's progress toward its count and its reward, and loads its icon from the sprite
 * named "Events_" plus the event id.
 */
using UnityEngine;

public class EventData : MonoBehaviour
{
    public bool single = false;
    public BeardyString id = string.Empty;
    public BeardyString frequency = "Daily";
    public BeardyInt count = 0;
    public BeardyInt progress = 0;
    public BeardyInt reward = 0;
    public string description = string.Empty;
    public BeardyBool available = false;

    public Sprite LoadIcon()
    {
        string assetPath = "Events_" + id;
        Sprite icon = AssetsManager.GetSprite(assetPath);
        return icon;
    }
}
