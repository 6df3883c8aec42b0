// Stand-in for the game's analytics service (not had here): each event is only written to the console.
using System;
using UnityEngine;

public class AnalyticsManager : MonoBehaviour
{
	public enum TutorialSteps
	{
		Invalid
	}

	static void Write(string text)
	{
		Console.WriteLine("Analytics: " + text);
	}

	public void LogEvent(bool online, string category, string action)
	{
		Write(category + " / " + action);
	}

	public void LogEvent(bool online, string category, string action, string label, int value)
	{
		Write(category + " / " + action + " / " + label + " = " + value);
	}

	public void LogEvent(bool online, string category, string action, string label, long value)
	{
		Write(category + " / " + action + " / " + label + " = " + value);
	}

	public void LogScreen(bool online, string screen)
	{
		Write("screen " + screen);
	}

	public void CampaignMissionComplete(bool online, int mission)
	{
		Write("campaign mission complete " + mission);
	}

	public void FeatureUnlock(bool online, string feature)
	{
		Write("feature unlocked " + feature);
	}

	public void TutorialFunnelEvent(bool online, TutorialSteps step)
	{
		Write("tutorial step " + step);
	}
}
