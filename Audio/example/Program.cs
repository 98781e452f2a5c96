using System;
using System.Diagnostics;
using System.Threading;
using Audio;


namespace AudioExample
{
	/// @brief plays an mp3 with its midi and prints every note on as it is struck
	/// usage: AudioExample.exe song.mp3 song.mid [trackName]
	class Program
	{
		static void Main(string[] args)
		{
			// Main expects at least the mp3 and midi paths; with fewer arguments args[0] or
			// args[1] throws.
			var song = new MSongScheduler(args[0], args[1]);
			song.noteOn = (sender, track) => Console.WriteLine("{0,8:0.000} s  note on  {1}", song.RunningTime(), track);
			if (args.Length > 2)
			{
				// Only names of tracks kept from the midi are registered, so any other name makes
				// NoteOnTrack throw KeyNotFoundException.
				song.NoteOnTrack(args[2], (sender, track) =>
				{
					MTrack t = (MTrack)sender;
					double struck = song.RunningTime() + t.TimeToNextNoteOn(song.RunningTime());
					Console.WriteLine("{0,8:0.000} s  {1}: next note in {2:0.000} s, {3:0.###} beats per second", struck, track, t.TimeToNextNoteOn(struck), t.BeatsPerSecondAtTime(struck));
				});
			}

			var timer = Stopwatch.StartNew();
			double lastTime = 0;
			song.Play();
			while (song.IsPlaying())
			{
				double time = timer.Elapsed.TotalSeconds;
				// Update is given the seconds since the previous call, not the absolute time.
				song.Update(time - lastTime);
				lastTime = time;
				Thread.Sleep(5);
			}
			song.Stop();
			song.Dispose();
		}
	}
}
