/*
 * Tests MTrack timing across tempo changes, and MSongScheduler's note callbacks during real-time
 * playback. The first test builds tracks beat by beat. The second writes a two-track MIDI file
 * with a 60 bpm conductor track to a temp path and plays it beside data/short.mp3. It feeds Update
 * the stopwatch time since the last call, as a main loop would, until IsPlaying turns false.
 */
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
			// The note struck at 4 s is the fourth one, index 3, and it is still current at 4.5 s.
			Assert.Equal(3, track.CurrentNote(4.5));
			Assert.Equal(2, track.BeatsPerSecondAtTime(0.5), 6);
			Assert.Equal(1, track.BeatsPerSecondAtTime(3), 6);
			// The track closes at beat 8: 2 s to reach beat 4, plus 4 beats at one a second.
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
			// Lead strikes at 0, 0.5 and 1 s, Bass at 0 and 0.75 s (60 bpm in a conductor track without notes, 480 ticks a beat)
			var events = new MidiEventCollection(1, 480);
			IList<MidiEvent> conductor = events.AddTrack();
			// One million microseconds a quarter note is 60 bpm. With 480 ticks a beat, tick 240
			// is 0.5 s and tick 360 is 0.75 s.
			conductor.Add(new TempoEvent(1000000, 0));
			conductor.Add(new MetaEvent(MetaEventType.EndTrack, 0, 960));
			AddTrack(events, "Lead", 0, 240, 480);
			AddTrack(events, "Bass", 0, 360);
			string midiPath = Path.GetTempFileName();
			MidiFile.Export(midiPath, events);

			var song = new MSongScheduler("data/short.mp3", midiPath); // 1.5 s of silence
			var struck = new List<string>();
			var bassTracks = new List<MTrack>();
			song.noteOn = (sender, track) => struck.Add(track);
			song.NoteOnTrack("Bass", (sender, track) => bassTracks.Add((MTrack)sender));

			Assert.InRange(PlayThrough(song), 1.4, 3);
			// Both tracks strike at 0 s, with Lead first.
			Assert.Equal(new[] { "Lead", "Bass", "Lead", "Bass", "Lead" }, struck);
			Assert.Equal(2, bassTracks.Count);
			Assert.Equal(0.75, bassTracks[0].TimeToNextNoteOn(0), 6);

			// a track's callback alone, with none for every note
			var trackOnly = new MSongScheduler("data/short.mp3", midiPath);
			int leadNotes = 0;
			trackOnly.NoteOnTrack("Lead", (sender, track) => ++leadNotes);
			PlayThrough(trackOnly);
			Assert.Equal(3, leadNotes);
		}

		static double PlayThrough(MSongScheduler song)
		{
			var timer = Stopwatch.StartNew();
			double lastTime = 0;
			song.Play();
			// The 10 s cap ends the loop if the song never stops playing.
			while (song.IsPlaying() && timer.Elapsed.TotalSeconds < 10)
			{
				double time = timer.Elapsed.TotalSeconds;
				song.Update(time - lastTime);
				lastTime = time;
				System.Threading.Thread.Sleep(5);
			}
			song.Stop();
			song.Dispose();
			return timer.Elapsed.TotalSeconds;
		}

		static void AddTrack(MidiEventCollection events, string name, params long[] ticks)
		{
			IList<MidiEvent> track = events.AddTrack();
			track.Add(new TextEvent(name, MetaEventType.SequenceTrackName, 0));
			foreach (long tick in ticks)
			{
				var note = new NoteOnEvent(tick, 1, 60, 100, 100);
				track.Add(note);
				track.Add(note.OffEvent);
			}
			// The end of the track falls one beat after the last note, so ticks must not be empty.
			track.Add(new MetaEvent(MetaEventType.EndTrack, 0, ticks[ticks.Length - 1] + 480));
		}
	}
}
