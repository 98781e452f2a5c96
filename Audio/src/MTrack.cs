using System;
using System.Collections.Generic;


namespace Audio
{
	/// <summary> contains note on and beat speed information for a single midi track
	/// </summary>
	public class MTrack
	{
		public double duration
		{
			get {
				// This is the end-of-track time that PostInitialize appends last. Before
				// CloseTrack the list is empty and this throws.
				return timeToChangeBps[timeToChangeBps.Count - 1];
			}
		}
		public MTrack(string initialName)
		{
			name = initialName;
		}
		public bool HasData()
		{
			return noteOnBeatTimes.Count != 0;
		}

		public int CurrentNote(double time)
		{
			if (noteOnTimes.Count == 0)
				throw new Exception("Sampling current note on empty track. This will generally result in your code thinking a new node has been hit every single frame and is not allowed. Make sure to call CloseTrack on your track and to have only valid tracks in your midi data.");

			// Returns the index of the last note struck at or before time, and -1 up to and
			// including the first note's time. The scans here assume noteOnTimes is ascending,
			// which holds when notes are added in beat order.
			if (time <= noteOnTimes[0]) return -1; // the first note isn't struck yet
			for (int i = 1; i < noteOnTimes.Count; ++i)
			{
				if (time < noteOnTimes[i])
					return i - 1;
			}

			return noteOnTimes.Count - 1;
		}

		/// <returns> An interpolated value between 0 and 1 representing progress between notes
		/// <param name="time"> the time to sample at
		/// <param name="currentNote"> the note we're currently on (outputted)
		public double CurrentParameter(double time, out int currentNote)
		{
			currentNote = CurrentNote(time);
			return CurrentParameter(time, currentNote);
		}
		/// <returns> An interpolated value between 0 and 1 representing progress between notes
		/// <param name="time"> the time to sample at
		/// <param name="currentNote"> the note we're currently on
		public double CurrentParameter(double time, int currentNote)
		{
			if (noteOnTimes.Count < 2) return 0;

			// Before the first note or after the last there is no following note to interpolate
			// toward, so 0 is returned.
			if (currentNote < 0 || currentNote == noteOnTimes.Count - 1) return 0;

			// With notes at 1.0 s and 1.5 s, time 1.25 s gives 0.5.
			return (time - noteOnTimes[currentNote]) / (noteOnTimes[currentNote + 1] - noteOnTimes[currentNote]);
		}

		public void SetName(string name)
		{
			this.name = name;
		}
		public string Name()
		{
			return name;
		}
		public void AddNoteOnBeat(double beat)
		{
			noteOnBeatTimes.Add(beat);
		}
		public void CloseTrack(double beat)
		{
			// The end beat goes into beatToChangeBps with no matching bps, so that list is one
			// longer than bpsChanges. CloseTrack must come after all notes and tempo changes, and
			// only once, because each call appends to the time lists again.
			beatToChangeBps.Add(beat);
			PostInitialize();
		}
		public void AddSpeedChangeOnBeat(double beat, double newBeatsPerSecond)
		{
			//bps changes should have an extra value at the end for beat speed for the rest of the song
			beatToChangeBps.Add(beat);
			bpsChanges.Add(newBeatsPerSecond);
		}

		private void PostInitialize()
		{
			double elapsedTime = 0;
			// 120 / 60 is integer division but exact: 2 beats per second.
			double lastBps = 120 / 60; // bps default is 120

			// go over each bps change and add it
			for (int i = 0; i < bpsChanges.Count; ++i)
			{
				if (i != 0)
					elapsedTime += (beatToChangeBps[i] - beatToChangeBps[i - 1]) / lastBps;
				else
					elapsedTime += beatToChangeBps[i] / lastBps;

				lastBps = bpsChanges[i];
				
				// the next elapsed time should be the time until this change
				timeToChangeBps.Add(elapsedTime);
			}

			// add to the elapsed time the time from the last bps change at this point to the bps
			if (beatToChangeBps.Count - 2 >= 0)
				elapsedTime += (beatToChangeBps[beatToChangeBps.Count - 1] - beatToChangeBps[beatToChangeBps.Count - 2]) / lastBps;
			else
				elapsedTime += beatToChangeBps[beatToChangeBps.Count - 1] / lastBps;

			timeToChangeBps.Add(elapsedTime);

			// go over all the note on beats
			for (int j = 0; j < noteOnBeatTimes.Count; ++j)
			{
				bool added = false;
				// find the bps change that bounds this note
				for (int k = 1; k < bpsChanges.Count; ++k)
				{
					// k starts at 1 because a note before change k is timed from change k - 1 at
					// that change's speed.
					if (beatToChangeBps[k] > noteOnBeatTimes[j])
					{
						// the time at the first bps change + stretch this beat out
						added = true;
						noteOnTimes.Add(timeToChangeBps[k-1] + ((noteOnBeatTimes[j] - beatToChangeBps[k - 1]) / bpsChanges[k - 1]));
						break;
					}
				}

				// if we didn't get added, we're between the last bps change and the end
				if (!added)
				{
					// if we have at least 1 bps change
					if (bpsChanges.Count > 0 && beatToChangeBps[bpsChanges.Count - 1] <= noteOnBeatTimes[j])
					{
						noteOnTimes.Add(timeToChangeBps[bpsChanges.Count - 1] + ((noteOnBeatTimes[j] - beatToChangeBps[bpsChanges.Count - 1]) / bpsChanges[bpsChanges.Count - 1]));
					} else
					// our bps doesnt ever change, just add with default of 120 = 2bps
					{
						noteOnTimes.Add(noteOnBeatTimes[j] / 2);
					}
				}
			}
		}

		/// @return time elapsed since last note on
		/// @note if time is at exactly a note on note, it will return 0 instead of the previous note frame
		public double TimeSinceLastNoteOn(double time)
		{
			if (noteOnTimes.Count == 0) throw new Exception("Sampling note time distance on empty track. This will generally result in your code thinking a new node has been hit every single frame and is not allowed. Make sure to call CloseTrack on your track and to have only valid tracks in your midi data.");

			for (int i = 1; i < noteOnTimes.Count; ++i)
			{
				if (noteOnTimes[i] > time)
				{
					// A note exactly at time counts as the last one, so this returns 0. Before the
					// first note the result is negative.
					return time - noteOnTimes[i - 1];
				}
			}
			return time - noteOnTimes[noteOnTimes.Count - 1]; // after the last note on
		}

		/// @return time remaining until the next note on
		/// @note if time is at exactly a note on note, it will look for the next one
		public double TimeToNextNoteOn(double time)
		{
			if (noteOnTimes.Count == 0) throw new Exception("Sampling note time distance on empty track. This will generally result in your code thinking a new node has been hit every single frame and is not allowed. Make sure to call CloseTrack on your track and to have only valid tracks in your midi data.");

			for (int i = 0; i < noteOnTimes.Count; ++i)
			{
				if (noteOnTimes[i] > time)
				{
					return noteOnTimes[i] - time;
				}
			}
			// Past the last note there is no next one, and 0 is returned.
			return 0;
		}

		/// @return beats per second at given time t  in seconds
		public double BeatsPerSecondAtTime(double time)
		{
			for (int i = 0; i < bpsChanges.Count; ++i)
			{
				// The first change that starts later than time means the change before it is in
				// effect. The end-time entry at index bpsChanges.Count is never read here.
				if (timeToChangeBps[i] > time)
				{
					if (i == 0)
						return 120.0 / 60.0; // before the first change, default bps
					return bpsChanges[i - 1];
				}
			}

			// we're past all the changes!
			if (bpsChanges.Count > 0)
			{
				return bpsChanges[bpsChanges.Count - 1];
			}

			return 120.0 / 60.0; // default bps
		}

		private List<double> noteOnBeatTimes = new List<double>();
		/// stores the speed this track is played at in beats per second instead of bpm
		/// final value is the song tempo at the end of the song
		private List<double> bpsChanges = new List<double>();

		private List<double> beatToChangeBps = new List<double>();

		// between these two lists is track of beat per second and seconds per beat
		private List<double> noteOnTimes = new List<double>();
		private List<double> timeToChangeBps = new List<double>();
		private string name;
	}
}
