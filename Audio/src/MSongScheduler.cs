using System.Collections.Generic;
using NAudio.Midi;
using NAudio.Wave;


namespace Audio
{
	/// @brief an mp3/midi processor that can send notify you when notes on each track ar struck. Provides much easier timing for working with audio
	public class MSongScheduler : MSong
	{
		/// @brief is called when ANY note on any track has an on event. Don't use this probably
		public delegate void NoteOnEvent(object sender, string track);
		public NoteOnEvent noteOn = null;

		public MSongScheduler(string mp3path) : base(mp3path) { }
		public MSongScheduler(string mp3path, string midipath) : base(mp3path, midipath) { }

		/// <summary> Call when a note on a track is struck, the name is based on the name of the track [1, 2, etc]
		/// </summary>
		public void NoteOnTrack(string trackName, NoteOnEvent callback)
		{
			// += reads the entry first, so the name must already be a key. Several callbacks can
			// be combined on one track.
			trackNoteOn[trackName] += callback;
		}
		
		/// <summary>
		/// Field initializers run before the base constructor, so this dictionary exists when
		/// MSong's constructor calls the ProcessMidiTrack override.
		/// </summary>
		Dictionary<string, NoteOnEvent> trackNoteOn = new Dictionary<string, NoteOnEvent>();

		/// <summary> Call this every frame with the deltatime of the frame. Makes things in callbacks work
		/// </summary>
		public void Update(double deltaTime)
		{
			// While paused or stopped, runningTime does not advance and stays in step with
			// playback.
			if (!IsPlaying()) return;

			foreach (string s in tracks.Keys)
			{
				MTrack track = tracks[s];
				// A note on is reported when the note index at the start of the frame differs from
				// the index at its end. The callback runs before the note's time, and several
				// notes inside one frame fire only once.
				int currentNote = track.CurrentNote(runningTime);
				int futureNote = track.CurrentNote(runningTime + deltaTime);

				// notes are different so the next frame is definitely a different note
				if (currentNote != futureNote)
				{
					if (noteOn != null)
						noteOn(this, s);
					if (trackNoteOn[s] != null)
						trackNoteOn[s](track, s);
				}
			}

			runningTime += deltaTime;
		}

		private double runningTime = 0;

		public double RunningTime()
		{
			return runningTime;
		}
		protected override MTrack ProcessMidiTrack(MidiFile mid, double ticksToBeat, int i)
		{
			MTrack track = base.ProcessMidiTrack(mid, ticksToBeat, i);
			if (track != null)
				trackNoteOn[track.Name()] = null;

			return track;
		}
	}
}
