// The start: plays Unity's part. Builds the scene, loads it and runs its frames, and takes typed lines:
// tap PATH (the Button on the object at that path), wait SECONDS, show, quit. The game logs to the console.
using System;
using System.Globalization;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Host
{
	public const float FrameLength = 1f / 30f;

	public static void Main()
	{
		Scene.Build();
		Engine.Load();
		Wait(1f);
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			string[] words = line.Trim().Split(' ', 2);
			string argument = words.Length > 1 ? words[1].Trim() : "";
			switch (words[0])
			{
				case "tap": Console.WriteLine(Tap(argument) ? "tapped " + argument : "no button at " + argument); break;
				case "wait": Wait(float.Parse(argument, CultureInfo.InvariantCulture)); break;
				case "show": Console.Write(Show()); break;
				case "quit": return;
				case "": break;
				default: Console.WriteLine("commands: tap PATH, wait SECONDS, show, quit"); break;
			}
		}
	}

	// Frames of a thirtieth of a second, longer ones for long waits; the game clock moves with them.
	public static void Wait(float seconds)
	{
		Engine.Run(seconds, Math.Max(FrameLength, seconds / 1000f));
	}

	// Taps an active, interactable Button, then lets a frame run. As in Unity, an exception in a handler is logged.
	public static bool Tap(string path)
	{
		GameObject go = GameObject.Find(path);
		Button button = go == null ? null : go.GetComponent<Button>();
		if (button == null || !button.IsInteractable())
			return false;
		try
		{
			button.onClick.Invoke();
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
		Engine.RunFrame(FrameLength);
		return true;
	}

	// What is drawn: each active canvas (the top bar, the screens shown, the tutorial), its texts and the buttons to tap.
	public static string Show()
	{
		StringBuilder sb = new StringBuilder();
		foreach (Canvas canvas in Scene.canvases)
		{
			if (!canvas.gameObject.activeInHierarchy)
				continue;
			FrontendScreen screen = canvas.GetComponent<FrontendScreen>();
			sb.AppendLine("[" + (screen != null ? screen.restorePointTag : canvas.name) + "]");
			foreach (TMP_Text text in canvas.GetComponentsInChildren<TMP_Text>())
				if (!string.IsNullOrEmpty(text.text))
					sb.AppendLine("  " + text.name + ": " + text.text);
			foreach (Button button in canvas.GetComponentsInChildren<Button>())
				if (button.IsInteractable())
					sb.AppendLine("  tap " + Path(button.transform));
		}
		return sb.ToString();
	}

	static string Path(Transform t)
	{
		return t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
	}
}
