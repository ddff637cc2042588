// Stand-in for the NAudio.Lame package, which no registry here serves: only the members that
// Test_ChatGPT calls. It encodes for real by handing 16-bit PCM on to Debian's libmp3lame.
using NAudio.Wave;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace NAudio.Lame
{
    /// <summary>
    /// Only VBR_90 is defined in this stub; the NAudio.Lame package's LAMEPreset has many more
    /// presets.
    /// </summary>
    public enum LAMEPreset
    {
        VBR_90 = 490
    }

    public class LameMP3FileWriter : Stream
    {
        const string LIB = "libmp3lame.so.0";

        [DllImport(LIB)] static extern IntPtr lame_init();
        [DllImport(LIB)] static extern int lame_set_in_samplerate(IntPtr gfp, int rate);
        [DllImport(LIB)] static extern int lame_set_num_channels(IntPtr gfp, int channels);
        [DllImport(LIB)] static extern int lame_set_preset(IntPtr gfp, int preset);
        [DllImport(LIB)] static extern int lame_init_params(IntPtr gfp);
        [DllImport(LIB)] static extern int lame_encode_buffer(IntPtr gfp, short[] left, short[] right, int samples, byte[] mp3buf, int size);
        [DllImport(LIB)] static extern int lame_encode_flush(IntPtr gfp, byte[] mp3buf, int size);
        [DllImport(LIB)] static extern int lame_close(IntPtr gfp);

        FileStream file;
        IntPtr lame;
        int channels;

        public LameMP3FileWriter(string fileName, WaveFormat format, LAMEPreset preset)
        {
            // This stub accepts only 16-bit PCM, while the NAudio.Lame writer also accepts 32-bit
            // IEEE float input.
            if ( format.Encoding != WaveFormatEncoding.Pcm || format.BitsPerSample != 16 )
                throw new ArgumentException("Only 16-bit PCM can be encoded", "format");
            channels = format.Channels;
            lame = lame_init();
            lame_set_in_samplerate(lame, format.SampleRate);
            lame_set_num_channels(lame, channels);
            lame_set_preset(lame, (int)preset);
            if ( lame_init_params(lame) < 0 )
                throw new InvalidOperationException("LAME refused the format");
            file = new FileStream(fileName, FileMode.Create, FileAccess.Write);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            int samples = count / 2 / channels;
            short[] left = new short[samples], right = new short[samples];
            for ( int n = 0; n < samples; n++ )
            {
                left[n] = BitConverter.ToInt16(buffer, offset + n * channels * 2);
                right[n] = BitConverter.ToInt16(buffer, offset + (n * channels + channels - 1) * 2);
            }
            // lame.h's worst case for the output size.
            byte[] mp3 = new byte[samples * 5 / 4 + 7200];
            file.Write(mp3, 0, lame_encode_buffer(lame, left, right, samples, mp3, mp3.Length));
        }

        protected override void Dispose(bool disposing)
        {
            if ( lame != IntPtr.Zero )
            {
                byte[] mp3 = new byte[7200];
                file.Write(mp3, 0, lame_encode_flush(lame, mp3, mp3.Length));
                lame_close(lame);
                lame = IntPtr.Zero;
                file.Dispose();
            }
            base.Dispose(disposing);
        }

        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { return file.Length; } }
        public override long Position { get { return file.Position; } set { throw new NotSupportedException(); } }
        public override void Flush() { file.Flush(); }
        public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }
}
