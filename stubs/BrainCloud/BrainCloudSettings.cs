// Stand-in for the brainCloud SDK's settings asset (an outside SDK for the game's server): the
// dispatcher address is the local file of the in-process server's store, never a network address.
// BRAINCLOUD_STORE names that file; by default it lies beside the player's data folder, so that
// players with sibling data folders share one server.
using System;
using System.IO;
using UnityEngine;

namespace BrainCloudUnity
{
	public class BrainCloudSettings
	{
		public static BrainCloudSettings Instance { get; } = new BrainCloudSettings();

		public string DispatcherURL
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("BRAINCLOUD_STORE");
				if (string.IsNullOrEmpty(path))
				{
					path = Path.Combine(Path.GetDirectoryName(Application.persistentDataPath.TrimEnd('/', '\\')), "braincloud-server.json");
				}
				return new Uri(Path.GetFullPath(path)).AbsoluteUri;
			}
		}
	}
}
