/*
 * Sends typed queries to the cOpenAIChat object and shows its streamed replies, and can turn a
 * voice recording into a query. The constructor disables input and lists audio devices;
 * Form1_Shown wires the chat events and enables input. Send logs the query and calls SendMsg; text
 * arrives through OnReceivedText, and OnFinishedReply restores the controls. Record captures into
 * an in-memory WAV. Stop waits for capture to end, saves WAV and MP3 files under C:\temp,
 * transcribes the MP3 and sends the result through btSend_Click.
 */
using NAudio.Lame;
using NAudio.Wave;
using System;
using System.IO;
using System.Windows.Forms;

namespace Test_ChatGPT
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Replaced in Form1_Shown, and only that second instance gets event handlers.
        /// </summary>
        cOpenAIChat chat = new cOpenAIChat("gpt-4o-mini");
        string STR_PATH_EXE;

        public Form1()
        {
            InitializeComponent();
            // Input stays off until Form1_Shown has wired the chat events.
            EnableUI(false);
            ReadAudioSources();
            STR_PATH_EXE = Path.GetDirectoryName(Application.ExecutablePath);
            // The animated GIF is the recording indicator and is shown only while recording.
            pictureBox1.Load(Path.Combine(STR_PATH_EXE, "anim3_128.gif"));
            pictureBox1.Visible = false;
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            this.DoubleBuffered = true;
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            this.UpdateStyles();
        }

        private void EnableUI(bool val)
        {
            edQuery.Enabled = val;
            btSend.Enabled = val;
        }

        private void Form1_Shown(object sender, EventArgs e)
        {
            chat = new cOpenAIChat("gpt-4o-mini");
            chat.OnReceivedText += Chat_OnReceivedText;
            chat.OnFinishedReply += Chat_OnFinishedReply;
            chat.OnError += Chat_OnError;
            EnableUI(true);
        }

        private void Chat_OnReceivedText(object Sender, string Text)
        {
            Log(Text);
            // Pumps pending window messages so each appended piece of text is painted as it
            // arrives.
            Application.DoEvents();
        }

        private void Chat_OnFinishedReply(object sender, EventArgs e)
        {
            EnableUI(true);
            // Undoes the busy state that btSend_Click set.
            btCancel.Enabled = false; progressBar1.Visible = false;
            edQuery.Focus(); edQuery.SelectAll();
            Log("\r\n\r\n");
        }

        private void Chat_OnError(object sender, Exception Ex)
        {
            Log("\r\nERROR: " + Ex.GetType().Name + " : " + Ex.Message);
        }

        private void Log(string msg)
        {
            edResponse.SuspendLayout();
            // CRLF is turned into LF first so the second Replace does not double it; "a\r\nb\nc"
            // becomes "a\nb\nc", then each LF becomes Environment.NewLine.
            edResponse.AppendText(msg.Replace("\r\n", "\n").Replace("\n", Environment.NewLine));
            edResponse.ScrollToCaret();
            edResponse.ResumeLayout();
        }


        private void btSend_Click(object sender, EventArgs e)
        {
            EnableUI(false);
            btCancel.Enabled = true; progressBar1.Visible = true;
            Log("=====================================\r\n");
            Log(edQuery.Text + "\r\n");
            Log("=====================================\r\n");
            // Controls stay disabled until OnFinishedReply fires.
            chat.SendMsg(edQuery.Text);
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            chat.Cancel();
        }




        WaveInEvent waveIn;
        WaveFileWriter writer;
        MemoryStream ms;
        /// <summary>
        /// Blocks a second start while a recording is in progress.
        /// </summary>
        bool is_recording = false;
        /// <summary>
        /// True from StartRecording until RecordingStopped; btStop_Click waits on it.
        /// </summary>
        bool is_capturing = false;

        private void ReadAudioSources()
        {
            cbSource.Items.Clear();
            cbSource.Items.Add("<No Audio Source>");
            cbSource.SelectedIndex = 0;
            // Device n is stored at item n+1 because item 0 is the placeholder; btRecord_Click
            // subtracts 1.
            for ( int n = 0; n < WaveIn.DeviceCount; n++ )
            {
                var caps = WaveIn.GetCapabilities(n);
                cbSource.Items.Add(caps.ProductName);
            }

            // Preselects the first real device when one exists.
            if ( cbSource.Items.Count > 1 ) cbSource.SelectedIndex = 1;
        }

        void btRecord_Click(object sender, EventArgs ev)
        {

            // Index 0 is the placeholder, so nothing is recorded.
            if ( cbSource.SelectedIndex == 0 ) return;
            if ( is_recording ) return;


            is_recording = true;
            btRecord.Enabled = false;
            btStop.Enabled = true;
            pictureBox1.Visible = true;

            waveIn = new WaveInEvent();
            waveIn.DeviceNumber = cbSource.SelectedIndex - 1;
            waveIn.WaveFormat = new WaveFormat(44100, 1); // 44.1kHz, 1 channel

            ms = new MemoryStream();
            // IgnoreDisposeStream keeps ms open when the writer is disposed, so the finished WAV
            // can still be read back.
            writer = new WaveFileWriter(new NAudio.Utils.IgnoreDisposeStream(ms), waveIn.WaveFormat);

            waveIn.DataAvailable += (s, e) =>
            {
                writer.Write(e.Buffer, 0, e.BytesRecorded);
            };
            // Raised on this thread once the capture thread has handed on its last buffer.
            waveIn.RecordingStopped += (s, e) => is_capturing = false;

            waveIn.StartRecording();
            is_capturing = true;
        }

        private void btStop_Click(object sender, EventArgs e)
        {
            try
            {
                waveIn.StopRecording();
                // The last buffers still come to DataAvailable after StopRecording returns, so the
                // writer is finished (which writes the WAV header's lengths) only after RecordingStopped;
                // Stop is disabled while the wait handles window messages.
                btStop.Enabled = false;
                while ( is_capturing ) Application.DoEvents();

                writer.Dispose();
                writer = null;
                waveIn.Dispose();
                waveIn = null;

                // Rewinds so the whole WAV, header included, is copied to disk.
                ms.Position = 0;

                Directory.CreateDirectory(@"C:\temp");
                using ( var fsw = new FileStream(@"C:\temp\audio.wav", FileMode.Create, FileAccess.Write) )
                {
                    byte[] b = new byte[ms.Length];
                    ms.Read(b, 0, (int)ms.Length);
                    fsw.Write(b, 0, b.Length);
                }

                // The read above left the position at the end, so it is rewound again for the
                // reader.
                ms.Position = 0;

                using ( var wfr = new WaveFileReader(ms) )
                {
                    // Reads the WAV back from memory and encodes it to MP3 with LAME's VBR_90
                    // preset.
                    using ( var lw = new LameMP3FileWriter(@"C:\temp\audio.mp3", wfr.WaveFormat, LAMEPreset.VBR_90) )
                    {
                        wfr.CopyTo(lw);
                    }
                }


                ms.Dispose();
                ms = null;



                var tr = new cOpenAITranscriber();

                // The transcript replaces the query text and goes through the normal send path;
                // btSend_Click does not use its arguments, so nulls are fine.
                edQuery.Text = tr.TranscribeMP3File(@"C:\temp\audio.mp3");
                btSend_Click(null, null);
            }
            finally
            {
                // Runs even if saving, encoding or transcription throws, so recording can start
                // again.
                pictureBox1.Visible = false;
                is_recording = false;
                btRecord.Enabled = true;
                btStop.Enabled = false;
            }
        }
    }
}
