using UnityEngine;

public class EventData : MonoBehaviour
{
    public bool single = false;
    public MelneroString id = string.Empty;
    public MelneroString frequency = "Daily";
    public MelneroInt count = 0;
    public MelneroInt progress = 0;
    public MelneroInt reward = 0;
    public string description = string.Empty;
    public MelneroBool available = false;

    public Sprite LoadIcon()
    {
        // The sprite key is the id prefixed with "Events_", so a renamed id needs a matching
        // sprite.
        string assetPath = "Events_" + id;
        Sprite icon = AssetsManager.GetSprite(assetPath);
        return icon;
    }
}
