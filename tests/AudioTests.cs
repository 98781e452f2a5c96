using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Audio;
using NAudio.Midi;
using Xunit;

namespace Tests
{
	public class AudioTests
	{
		[Fact]
		public void TrackTimesNotesAcrossTempoChanges()
		{
			var track = new MTrack("0");
			track.AddSpeedChangeOnBeat(0, 2); // 120 bpm
			track.AddSpeedChangeOnBeat(4, 1); // 60 bpm
			foreach (double beat in new double[] { 0, 2, 4, 6 })
				track.AddNoteOnBeat(beat);
			track.CloseTrack(8);

			// notes at 0, 1, 2 and 4 s
			Assert.Equal(1, track.TimeToNextNoteOn(0), 6);
			Assert.Equal(1, track.TimeToNextNoteOn(1), 6);
			Assert.Equal(2, track.TimeToNextNoteOn(2), 6);
			Assert.Equal(3, track.CurrentNote(4.5));
			Assert.Equal(2, track.BeatsPerSecondAtTime(0.5), 6);
			Assert.Equal(1, track.BeatsPerSecondAtTime(3), 6);
			Assert.Equal(6, track.duration, 6);

			var oneChange = new MTrack("1");
			oneChange.AddSpeedChangeOnBeat(0, 1); // 60 bpm
			oneChange.AddNoteOnBeat(0);
			oneChange.CloseTrack(6);
			Assert.Equal(6, oneChange.duration, 6);
		}

		[Fact]
		public void SchedulerCallsNoteOnPerTrackUntilTheSongEnds()
		{
			// Lead strikes at 0, 0.5 and 1 s, Bass at 0 and 0.75 s (120 bpm, 480 ticks a beat)
			var events = new MidiEventCollection(1, 480);
			AddTrack(events, "Lead", 0, 240, 480);
			AddTrack(events, "Bass", 0, 360);
			string midiPath = Path.GetTempFileName();
			MidiFile.Export(midiPath, events);

			var song = new MSongScheduler("data/short.mp3", midiPath); // 1.5 s of silence
			var struck = new List<string>();
			var bassTracks = new List<MTrack>();
			song.noteOn = (sender, track) => struck.Add(track);
			song.NoteOnTrack("Bass", (sender, track) => bassTracks.Add((MTrack)sender));

			var timer = Stopwatch.StartNew();
			double lastTime = 0;
			song.Play();
			while (song.IsPlaying() && timer.Elapsed.TotalSeconds < 10)
			{
				double time = timer.Elapsed.TotalSeconds;
				song.Update(time - lastTime);
				lastTime = time;
				System.Threading.Thread.Sleep(5);
			}
			song.Stop();
			song.Dispose();

			Assert.InRange(timer.Elapsed.TotalSeconds, 1.4, 3);
			Assert.Equal(new[] { "Lead", "Bass", "Lead" }, struck); // a track's first note has no note before it to change from
			Assert.Single(bassTracks);
		}

		static void AddTrack(MidiEventCollection events, string name, params long[] ticks)
		{
			IList<MidiEvent> track = events.AddTrack();
			track.Add(new TextEvent(name, MetaEventType.SequenceTrackName, 0));
			track.Add(new TempoEvent(500000, 0));
			foreach (long tick in ticks)
			{
				var note = new NoteOnEvent(tick, 1, 60, 100, 100);
				track.Add(note);
				track.Add(note.OffEvent);
			}
			track.Add(new MetaEvent(MetaEventType.EndTrack, 0, ticks[ticks.Length - 1] + 480));
		}
	}
}
