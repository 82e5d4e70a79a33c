// Stand-in for QuartzTypeLib, the interop of Windows' quartz.dll (DirectShow), which is not on
// these machines. It holds only the members that the player calls. The filter graph reads the
// main header of an AVI file for its length and video size; it draws nothing, plays no sound and
// has no clock, so its states and values are only what the calls set.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace QuartzTypeLib
{
    /// <summary>
    /// The graph's audio: volume in hundredths of a decibel, balance from -10000 to 10000.
    /// </summary>
    public interface IBasicAudio
    {
        int Volume { get; set; }
        int Balance { get; set; }
    }

    /// <summary>
    /// The graph's video window.
    /// </summary>
    public interface IVideoWindow
    {
        int Owner { get; set; }
        int WindowStyle { get; set; }
        int MessageDrain { get; set; }
        int Visible { get; set; }
        int AutoShow { get; set; }
        void SetWindowForeground(int focus);
        void SetWindowPosition(int left, int top, int width, int height);
        void HideCursor(int hideCursor);
    }

    /// <summary>
    /// The graph's position and length, in seconds.
    /// </summary>
    public interface IMediaPosition
    {
        double CurrentPosition { get; set; }
        double Duration { get; }
    }

    /// <summary>
    /// Runs, pauses and stops the graph.
    /// </summary>
    public interface IMediaControl
    {
        void Run();
        void Pause();
        void Stop();
        void GetState(int msTimeout, out int state);
    }

    public interface IMediaEvent
    {
    }

    /// <summary>
    /// Sends the graph's events to a window as a message.
    /// </summary>
    public interface IMediaEventEx : IMediaEvent
    {
        void SetNotifyWindow(int hwnd, int lMsg, int lInstanceData);
    }

    public interface IMediaTypeInfo
    {
    }

    /// <summary>
    /// The filter graph manager.
    /// </summary>
    public class FilgraphManagerClass : IBasicAudio, IVideoWindow, IMediaPosition, IMediaControl, IMediaEventEx, IMediaTypeInfo
    {
        /// <summary>
        /// DirectShow's error for a file that is not in a format it can render.
        /// </summary>
        private const int VFW_E_INVALID_FILE_FORMAT = unchecked((int)0x8004022F);

        private const int State_Stopped = 0;
        private const int State_Paused = 1;
        private const int State_Running = 2;

        private int state = State_Stopped;
        private double duration;
        private double currentPosition;
        private int videoWidth;
        private int videoHeight;
        private int volume;
        private int balance;
        private int owner;
        private int windowStyle;
        private int messageDrain;
        private int visible;
        private int autoShow;
        private int notifyWindow;
        private int notifyMessage;

        /// <summary>
        /// Builds the graph for a file: reads the main header ("avih") of a RIFF AVI file, which
        /// the format puts first in the file, in the "hdrl" list.
        /// </summary>
        public void RenderFile(string fileName)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(fileName)))
            {
                // Each chunk's size is read past: the header's fields stand at fixed places.
                string riff = ReadFourCC(reader);
                reader.ReadInt32();
                string avi = ReadFourCC(reader);
                string list = ReadFourCC(reader);
                reader.ReadInt32();
                string hdrl = ReadFourCC(reader);
                string avih = ReadFourCC(reader);
                reader.ReadInt32();
                if (riff != "RIFF" || avi != "AVI " || list != "LIST" || hdrl != "hdrl" || avih != "avih")
                {
                    throw new COMException("The file is not an AVI file: " + fileName, VFW_E_INVALID_FILE_FORMAT);
                }
                int microSecondsPerFrame = reader.ReadInt32();
                // Skips the maximum data rate, padding granularity and flags.
                reader.ReadBytes(12);
                int totalFrames = reader.ReadInt32();
                // Skips the initial frames, stream count and suggested buffer size.
                reader.ReadBytes(12);
                this.videoWidth = reader.ReadInt32();
                this.videoHeight = reader.ReadInt32();
                this.duration = (double)totalFrames * microSecondsPerFrame / 1000000;
            }
        }

        private static string ReadFourCC(BinaryReader reader)
        {
            return Encoding.ASCII.GetString(reader.ReadBytes(4));
        }

        public int VideoWidth
        {
            get
            {
                return this.videoWidth;
            }
        }

        public int VideoHeight
        {
            get
            {
                return this.videoHeight;
            }
        }

        public double Duration
        {
            get
            {
                return this.duration;
            }
        }

        public double CurrentPosition
        {
            get
            {
                return this.currentPosition;
            }
            set
            {
                this.currentPosition = value;
            }
        }

        public void Run()
        {
            this.state = State_Running;
        }

        public void Pause()
        {
            this.state = State_Paused;
        }

        public void Stop()
        {
            this.state = State_Stopped;
        }

        /// <summary>
        /// The graph has no pending state changes, so the timeout is never waited for.
        /// </summary>
        public void GetState(int msTimeout, out int state)
        {
            state = this.state;
        }

        public int Volume
        {
            get
            {
                return this.volume;
            }
            set
            {
                this.volume = value;
            }
        }

        public int Balance
        {
            get
            {
                return this.balance;
            }
            set
            {
                this.balance = value;
            }
        }

        public int Owner
        {
            get
            {
                return this.owner;
            }
            set
            {
                this.owner = value;
            }
        }

        public int WindowStyle
        {
            get
            {
                return this.windowStyle;
            }
            set
            {
                this.windowStyle = value;
            }
        }

        public int MessageDrain
        {
            get
            {
                return this.messageDrain;
            }
            set
            {
                this.messageDrain = value;
            }
        }

        public int Visible
        {
            get
            {
                return this.visible;
            }
            set
            {
                this.visible = value;
            }
        }

        public int AutoShow
        {
            get
            {
                return this.autoShow;
            }
            set
            {
                this.autoShow = value;
            }
        }

        /// <summary>
        /// Keeps the window and message for the graph's events; the graph has no clock, so it
        /// never reaches the end of the file and posts none.
        /// </summary>
        public void SetNotifyWindow(int hwnd, int lMsg, int lInstanceData)
        {
            this.notifyWindow = hwnd;
            this.notifyMessage = lMsg;
        }

        public int NotifyWindow
        {
            get
            {
                return this.notifyWindow;
            }
        }

        public int NotifyMessage
        {
            get
            {
                return this.notifyMessage;
            }
        }

        /// <summary>
        /// Nothing is drawn, so there is no window to bring forward.
        /// </summary>
        public void SetWindowForeground(int focus)
        {
        }

        /// <summary>
        /// Nothing is drawn, so the position is not kept.
        /// </summary>
        public void SetWindowPosition(int left, int top, int width, int height)
        {
        }

        /// <summary>
        /// Nothing is drawn, so there is no cursor to hide.
        /// </summary>
        public void HideCursor(int hideCursor)
        {
        }
    }
}
