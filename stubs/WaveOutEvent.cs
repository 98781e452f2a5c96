// Stand-in for NAudio.WinMM's WaveOutEvent, which plays through Windows' sound device (winmm.dll).
// It plays into silence: a background thread reads the provider at the pace of real time and drops
// what it reads. Only the members MSong calls.
using System.Diagnostics;
using System.Threading;

namespace NAudio.Wave
{
	public class WaveOutEvent
	{
		private IWaveProvider provider;
		private Thread thread;
		private long position;

		public PlaybackState PlaybackState { get; private set; } = PlaybackState.Stopped;

		public void Init(IWaveProvider waveProvider)
		{
			provider = waveProvider;
		}

		/// <summary> Starts playing, or resumes after Pause
		/// </summary>
		public void Play()
		{
			if (PlaybackState == PlaybackState.Playing)
				return;
			PlaybackState = PlaybackState.Playing;
			thread = new Thread(PlayThread) { IsBackground = true };
			thread.Start();
		}

		public void Pause()
		{
			if (PlaybackState == PlaybackState.Playing)
				PlaybackState = PlaybackState.Paused;
			thread?.Join();
		}

		public void Stop()
		{
			PlaybackState = PlaybackState.Stopped;
			thread?.Join();
			Interlocked.Exchange(ref position, 0);
		}

		/// <returns> bytes played since Init or the last Stop
		public long GetPosition()
		{
			return Interlocked.Read(ref position);
		}

		public void Dispose()
		{
			Stop();
		}

		private void PlayThread()
		{
			var format = provider.WaveFormat;
			var buffer = new byte[format.AverageBytesPerSecond / 10 / format.BlockAlign * format.BlockAlign];
			var clock = Stopwatch.StartNew();
			long startPosition = GetPosition();
			while (PlaybackState == PlaybackState.Playing)
			{
				long due = startPosition + (long)(clock.Elapsed.TotalSeconds * format.AverageBytesPerSecond);
				if (GetPosition() < due)
				{
					int read = provider.Read(buffer, 0, buffer.Length);
					if (read == 0)
					{
						PlaybackState = PlaybackState.Stopped;
						break;
					}
					Interlocked.Add(ref position, read);
				}
				else
				{
					Thread.Sleep(5);
				}
			}
		}
	}
}
