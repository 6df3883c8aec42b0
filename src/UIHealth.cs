/*
 * Forwards health values to a UIBar, which jumps straight to the new fill unless animation is
 * requested.
 */
using UnityEngine;

public class UIHealth : MonoBehaviour
{
    public UIBar health;

    public void Reset()
    {
        health.Reset();
    }

    public void SetHealth(IdleNumber newHealth, IdleNumber max, bool animateChange)
    {
        health.SetSize(newHealth, max, !animateChange);
    }
}
