/*
 * Each call writes to Unity's console at the matching level, then adds a line with the time and
 * level to log.txt in the persistent data folder.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>The game's log: each line goes to the console (Debug.Log*) and to log.txt in the data folder.</summary>
public static class OurLog
{
	static string LogFilePath
	{
		get { return Path.Combine(OurStorage.persistentDataPath, "log.txt"); }
	}

	static void WriteToFile(string level, string message)
	{
		// An IOException is ignored, so a failed write to the file still leaves the console
		// message.
		try
		{
			File.AppendAllText(LogFilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + level + message + Environment.NewLine);
		}
		catch (IOException)
		{
		}
	}

	public static void Log(string message)
	{
		Debug.Log(message);
		WriteToFile("", message);
	}

	public static void LogWarning(string message)
	{
		Debug.LogWarning(message);
		WriteToFile("Warning: ", message);
	}

	public static void LogError(string message)
	{
		Debug.LogError(message);
		WriteToFile("Error: ", message);
	}

	public static void LogException(Exception exception)
	{
		LogError(exception.ToString());
	}

	public static void ClearLogFile()
	{
		// The file is deleted here, and the next write creates it again.
		if (File.Exists(LogFilePath))
		{
			File.Delete(LogFilePath);
		}
	}
}
