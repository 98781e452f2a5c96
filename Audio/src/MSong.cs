using System.Collections.Generic;
using System.Linq;
using NAudio.Midi;
using NAudio.Wave;


namespace Audio
{
	/// @brief parses a .mp3 and a .mid and splits the midi notes into seperate tracks for playback
	public class MSong
	{
		public MSong(string mp3path, string midipath)
		{
			InitMp3(mp3path);
			InitMidi(midipath);
		}

		public MSong(string mp3path)
		{
			InitMp3(mp3path);
		}

		private void InitMidi(string midipath)
		{
			var mid = new MidiFile(midipath);

			// One quarter note counts as one beat, so absolute ticks times this gives beats. At
			// 480 ticks per quarter, an event at tick 960 is beat 2.
			double ticksToBeat = 1 / (double)mid.DeltaTicksPerQuarterNote;

			for (int i = 0; i < mid.Tracks; i++)
			{
				ProcessMidiTrack(mid, ticksToBeat, i);
			}

			return;
		}

		/// <summary> Begins playing the song. Equivalent of pressing play
		/// </summary>
		public void Play()
		{
			player.Play();
		}

		/// <summary> Returns true if currently playing
		/// </summary>
		public bool IsPlaying()
		{
			if (player.PlaybackState == PlaybackState.Playing)
			{
				var playerTime = player.GetPosition();
				// GetPosition and Length are both byte counts. Playback counts as ended at the
				// stream's last byte, even while the device still reports Playing.
				return playerTime < volumeStream.Length - 1;
			}
			return false;
		}

		/// <summary> Pauses the playback. Call Play again to continue playing
		/// </summary>
		public void Pause()
		{
			player.Pause();
		}

		/// <summary> Stops the playback
		/// </summary>
		public void Stop()
		{
			player.Stop();
		}

		/// <summary> Releases the mp3 and kills the stream
		/// </summary>
		public void Dispose()
		{
			volumeStream.Close();
			outputStream.Close();
			player.Dispose();
			volumeStream.Dispose();
			outputStream.Dispose();
		}

		protected Dictionary<string, MTrack> tracks = new Dictionary<string, MTrack>();
		private WaveStream outputStream;
		private WaveChannel32 volumeStream;
		private WaveOutEvent player;


		// Overridable function to create is own track with timing information
		/// @note timing MUST be provided
		protected virtual MTrack ProcessMidiTrack(MidiFile mid, double ticksToBeat, int i)
		{
			// The default name is the number of tracks already kept, so kept tracks are named "0",
			// "1", and so on, unless a SequenceTrackName event renames one. Two tracks with the
			// same name leave only the later one in the dictionary.
			MTrack track = new MTrack(tracks.Count.ToString());

			// in a multi-track file the tempo is in the first track, which may have no notes
			if (mid.FileFormat == 1 && i != 0 && !mid.Events[i].OfType<TempoEvent>().Any())
				foreach (TempoEvent tempoEvent in mid.Events[0].OfType<TempoEvent>())
					ProcessMeta(tempoEvent, track, ticksToBeat);

			foreach (MidiEvent nextEvent in mid.Events[i])
			{
				// The end-of-track event is what calls CloseTrack and turns beats into seconds. A
				// track without one never gets note times, and MTrack's sampling methods then
				// throw. Events after it are ignored.
				if (EndTrack(ticksToBeat, track, nextEvent))
					break;// reached end of track in midi, this is the last note

				// Every meta event returns true here, including types that are not handled, so
				// none of them is checked as a note.
				if (ProcessMeta(nextEvent, track, ticksToBeat))
					continue; // this event was a meta data event

				if (MidiEvent.IsNoteOn(nextEvent))
					track.AddNoteOnBeat(nextEvent.AbsoluteTime * ticksToBeat);
				
			}

			// this track had no information in it. Destroy it
			if (!track.HasData())
				return null;

			tracks[track.Name()] = track;
			return track;
		}

		private bool ProcessMeta(MidiEvent e, MTrack track, double ticksToBeat)
		{
			MetaEvent me = e as MetaEvent;
			if (me == null)
				return false;


			MetaEventType t = me.MetaEventType;
			if (t == MetaEventType.SequenceTrackName)
			{
				track.SetName((me as NAudio.Midi.TextEvent).Text);
			}
			else if (t == MetaEventType.SetTempo)
			{
				// Tempo is in beats per minute; dividing by 60 gives beats per second, so 120 bpm
				// becomes 2.
				track.AddSpeedChangeOnBeat(me.AbsoluteTime * ticksToBeat, ((NAudio.Midi.TempoEvent)me).Tempo / 60);
			}


			return true;
		}

		private bool EndTrack(double ticksToBeat, MTrack track, MidiEvent e)
		{
			if (NAudio.Midi.MidiEvent.IsEndTrack(e))
			{
				track.CloseTrack(e.AbsoluteTime * ticksToBeat);

				return true;
			}

			return false;
		}

		private void InitMp3(string mp3path)
		{
			outputStream = new Mp3FileReader(mp3path);
			volumeStream = new WaveChannel32(outputStream);
			player = new WaveOutEvent();
			player.Init(volumeStream);
		}

		/// <param name="vol"> volume setting from 0 to 1 with 1 at default mp3 volume
		public void SetVolume(float vol)
		{
			volumeStream.Volume = vol;
		}
	}
}
