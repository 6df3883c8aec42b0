// The start: plays Unity's part. Builds the scene, loads it and runs its frames, and takes typed lines:
// tap PATH (the Button or Toggle on the object at that path), hold PATH SECONDS (presses the HoldButton there that long),
// type PATH TEXT (into the InputField there), wait SECONDS, show, quit. The game logs to the console.
using System;
using System.Collections.Generic;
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
				case "hold": Console.WriteLine(Hold(argument) ? "held " + argument : "no hold button at " + argument); break;
				case "type": Console.WriteLine(Type(argument) ? "typed " + argument : "no input at " + argument); break;
				case "wait":
					if (float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
						Wait(seconds);
					break;
				case "show": Console.Write(Show()); break;
				case "quit": return;
				case "": break;
				default: Console.WriteLine("commands: tap PATH, hold PATH SECONDS, type PATH TEXT, wait SECONDS, show, quit"); break;
			}
		}
	}

	// Frames of a thirtieth of a second, longer ones for long waits; the game clock moves with them.
	public static void Wait(float seconds)
	{
		Engine.Run(seconds, Math.Max(FrameLength, seconds / 1000f));
	}

	// Taps an active, interactable Button (or flips a Toggle), then lets a frame run. As in Unity, an exception in a handler is logged.
	public static bool Tap(string path)
	{
		GameObject go = Find(path);
		Selectable target = go == null ? null : (Selectable)go.GetComponent<Button>() ?? go.GetComponent<Toggle>();
		if (target == null || !target.IsInteractable())
			return false;
		try
		{
			if (target is Toggle toggle)
				toggle.isOn = !toggle.isOn;
			else
				((Button)target).onClick.Invoke();
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
		Engine.RunFrame(FrameLength);
		return true;
	}

	// Presses the HoldButton on an active object (PATH SECONDS), runs frames for that time, then releases it.
	public static bool Hold(string pathAndSeconds)
	{
		int space = pathAndSeconds.LastIndexOf(' ');
		GameObject go = space < 0 ? null : Find(pathAndSeconds.Substring(0, space));
		HoldButton button = go == null ? null : go.GetComponent<HoldButton>();
		if (button == null || !go.activeInHierarchy || !float.TryParse(pathAndSeconds.Substring(space + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
			return false;
		button.OnPointerDown();
		Wait(seconds);
		button.OnPointerUp();
		Engine.RunFrame(FrameLength);
		return true;
	}

	// Types into an active InputField (PATH TEXT; the text may be empty), as a player's keystrokes change its value.
	public static bool Type(string pathAndText)
	{
		string[] words = pathAndText.Split(' ', 2);
		GameObject go = Find(words[0]);
		InputField input = go == null ? null : go.GetComponent<InputField>();
		if (input == null || !go.activeInHierarchy)
			return false;
		input.text = words.Length > 1 ? words[1] : "";
		Engine.RunFrame(FrameLength);
		return true;
	}

	// What is drawn: each active canvas (the top bar, the screens shown, the tutorial), its texts and the buttons to tap or hold.
	public static string Show()
	{
		StringBuilder sb = new StringBuilder();
		foreach (Canvas canvas in Scene.canvases)
		{
			if (!canvas.gameObject.activeInHierarchy)
				continue;
			FrontendScreen screen = canvas.GetComponent<FrontendScreen>();
			sb.AppendLine("[" + (screen != null ? screen.restorePointTag : canvas.name) + "]");
			foreach (Graphic text in canvas.GetComponentsInChildren<Graphic>())
			{
				string value = text is TMP_Text tmp ? tmp.text : text is Text legacy ? legacy.text : null;
				if (!string.IsNullOrEmpty(value))
					sb.AppendLine("  " + text.name + ": " + value);
			}
			foreach (Selectable button in canvas.GetComponentsInChildren<Selectable>())
				if ((button is Button || button is Toggle) && button.IsInteractable())
					sb.AppendLine("  tap " + Path(button.transform) + (button is Toggle toggle ? (toggle.isOn ? " (on)" : " (off)") : ""));
			foreach (HoldButton hold in canvas.GetComponentsInChildren<HoldButton>())
				sb.AppendLine("  hold " + Path(hold.transform) + " SECONDS");
			foreach (InputField input in canvas.GetComponentsInChildren<InputField>())
				sb.AppendLine("  type " + Path(input.transform) + " (" + input.text + ")");
		}
		return sb.ToString();
	}

	// Cells made from one prefab share a name: the path of the second is PARENT/NAME#2.
	static string Path(Transform t)
	{
		if (t.parent == null)
			return t.name;
		List<Transform> twins = Twins(t.parent, t.name);
		return Path(t.parent) + "/" + t.name + (twins.Count > 1 ? "#" + (twins.IndexOf(t) + 1) : "");
	}

	// A path's steps after the first NAME#N go down from the Nth of the twins.
	public static GameObject Find(string path)
	{
		string[] steps = path.Split('/');
		int first = Array.FindIndex(steps, step => step.Contains('#'));
		if (first < 1)
			return GameObject.Find(path);
		GameObject go = GameObject.Find(string.Join("/", steps, 0, first));
		for (int i = first; i < steps.Length && go != null; i++)
		{
			string[] nameAndN = steps[i].Split('#');
			List<Transform> twins = Twins(go.transform, nameAndN[0]);
			int n = 1;
			go = (nameAndN.Length == 1 || int.TryParse(nameAndN[1], out n)) && n >= 1 && n <= twins.Count ? twins[n - 1].gameObject : null;
		}
		return go;
	}

	static List<Transform> Twins(Transform parent, string name)
	{
		List<Transform> twins = new List<Transform>();
		for (int i = 0; i < parent.childCount; i++)
			if (parent.GetChild(i).name == name && parent.GetChild(i).gameObject.activeSelf)
				twins.Add(parent.GetChild(i));
		return twins;
	}
}
