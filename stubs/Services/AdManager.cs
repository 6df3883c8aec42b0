// Stand-in for the game's ad service (ads can't be had here): no ad is ever available, and
// watching one closes at once without a reward.
using System;
using UnityEngine;

public class AdManager : MonoBehaviour
{
	public bool ShouldShowAd()
	{
		return false;
	}

	public void WatchAd(string zoneId, Action onRewarded, Action onClosed)
	{
		Console.WriteLine("AdManager: no ad for " + zoneId);
		if (onClosed != null)
		{
			onClosed();
		}
	}

	public void ShowNetworkError()
	{
		Console.WriteLine("AdManager: no ad could be shown");
	}
}
