using System;
using UnityEngine;
using Xunit;
public class ScratchDump
{
	static void Dump(Transform t, string indent)
	{
		string comps = "";
		foreach (Component c in t.gameObject.GetComponentsInChildren<Component>(true)) if (c.gameObject == t.gameObject) comps += c.GetType().Name + (c is Behaviour b && !b.enabled ? "(disabled)" : "") + (c is TMPro.TMP_Text x ? "=" + x.text : "") + " ";
		Console.WriteLine(indent + t.name + (t.gameObject.activeSelf ? "" : " [off]") + " : " + comps);
		foreach (Transform child in t) Dump(child, indent + "  ");
	}
	[Fact]
	public void DumpBattleUI()
	{
		FreshGame.Start(FreshGame.NewFolder());
		Host.Tap("Main Menu/menuButtons/battleButton");
		Host.Tap("Main Menu/battleButtons/campaignButton");
		Host.Tap("Campaign Screen/viewport/currentMap/slotsContainer/currentMap_Slot0/prefabNext(Clone)");
		Host.Tap("Mission Info/playButton");
		Host.Wait(float.Parse(Environment.GetEnvironmentVariable("DUMPWAIT") ?? "5"));
		Dump(GameObject.Find(Environment.GetEnvironmentVariable("DUMPROOT") ?? "Battle UI").transform, "");
	}
}
