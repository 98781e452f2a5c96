// Stand-in for NAudio.WinMM's Mp3FileReader, which decodes through Windows' MP3 codec (msacm32.dll).
// This one hands the decoding to the NLayer package: 32-bit float samples, Length and Position in bytes.
using NLayer;

namespace NAudio.Wave
{
	public class Mp3FileReader : WaveStream
	{
		private readonly MpegFile mpegFile;
		private readonly WaveFormat waveFormat;

		public Mp3FileReader(string mp3FileName)
		{
			mpegFile = new MpegFile(mp3FileName);
			waveFormat = WaveFormat.CreateIeeeFloatWaveFormat(mpegFile.SampleRate, mpegFile.Channels);
		}

		public override WaveFormat WaveFormat => waveFormat;

		public override long Length => mpegFile.Length;

		public override long Position
		{
			get { return mpegFile.Position; }
			set { mpegFile.Position = value; }
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return mpegFile.ReadSamples(buffer, offset, count);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				mpegFile.Dispose();
			base.Dispose(disposing);
		}
	}
}
