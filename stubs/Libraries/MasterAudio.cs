// Stand-in for the Master Audio plugin (Dark Tonic): plays nothing, keeps the audio state readable and logs each call.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class MasterAudio
	{
		public static readonly HashSet<string> mutedBuses = new HashSet<string>();
		public static bool playlistMuted, everythingPaused;
		public static string currentPlaylist, currentClip;

		// Not Master Audio: clears the recorded state (between runs of a host or test).
		public static void Reset()
		{
			mutedBuses.Clear();
			playlistMuted = everythingPaused = false;
			currentPlaylist = currentClip = null;
		}

		private static void Log(string call)
		{
			Debug.Log("MasterAudio." + call);
		}

		public static void MuteBus(string bus)
		{
			mutedBuses.Add(bus);
			Log("MuteBus " + bus);
		}

		public static void UnmuteBus(string bus)
		{
			mutedBuses.Remove(bus);
			Log("UnmuteBus " + bus);
		}

		public static void MutePlaylist()
		{
			playlistMuted = true;
			Log("MutePlaylist");
		}

		public static void UnmutePlaylist()
		{
			playlistMuted = false;
			Log("UnmutePlaylist");
		}

		public static void PlaySound(string sound)
		{
			Log("PlaySound " + sound);
		}

		// Pauses playlists and sounds until a playlist is resumed or started.
		public static void PauseEverything()
		{
			everythingPaused = true;
			Log("PauseEverything");
		}

		public static void PauseAllPlaylists()
		{
			Log("PauseAllPlaylists");
		}

		public static void ResumeAllPlaylists()
		{
			everythingPaused = false;
			Log("ResumeAllPlaylists");
		}

		public static void ResumePlaylist()
		{
			everythingPaused = false;
			Log("ResumePlaylist");
		}

		public static void StartPlaylist(string playlist)
		{
			currentPlaylist = playlist;
			everythingPaused = false;
			Log("StartPlaylist " + playlist);
		}

		public static void TriggerPlaylistClip(string clip)
		{
			currentClip = clip;
			everythingPaused = false;
			Log("TriggerPlaylistClip " + clip);
		}
	}
}
