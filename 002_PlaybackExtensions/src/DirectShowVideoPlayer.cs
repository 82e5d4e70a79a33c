using System;
using System.Runtime.InteropServices;

namespace PlaybackExtensions
{
    /// <summary>
    /// Defines the interface for the DirectShowVideoPlayer class.
    /// </summary>
    [Guid("D47A948D-0D02-4b3f-8E08-0966F5B038AC")]
    public interface IDirectShowVideoPlayer
    {
        /// <summary>
        /// Call this first. Every other member checks for a loaded graph and does nothing, or
        /// returns a default, until Init has succeeded.
        /// </summary>
        bool Init(string fileName, IntPtr notifWindowHandle);
        void SetWindow(IntPtr parentWindowHandle);
        void SetWindowSize(int width, int height);
        double GetPos();
        double GetLen();
        void SetPos(double pos);
        void Play();
        void Pause();
        void Stop();
        void SetVolume(double volume);
        void SetBalance(double balance);
        int GetVideoWidth();
        int GetVideoHeight();
        void HideCursor(bool hideCursor);
        bool IsStopped();
    }

    /// <summary>
    /// This class allows us to play a video file, lets us
    /// set window size, position, owner and their states. This class is created in C# for managing
    /// a media content interface instance on which we can invoke methods to play video, set position,
    /// volume, window size etc.
    /// </summary>
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    [Guid("A9E1A21B-5D5A-44e9-922C-1A408F44A0A1")]
    public class DirectShowVideoPlayer : IDirectShowVideoPlayer
    {
        const int WM_APP = 0x8000;
        const int WM_GRAPHNOTIFY = WM_APP + 1;

        const int EC_COMPLETE = 0x01;
        const int WS_CHILD = 0x40000000;
        const int WS_CLIPCHILDREN = 0x02000000;
        const int WS_CLIPSIBLINGS = 0x04000000;
        /// <summary>
        /// OLE Automation booleans use -1 for true, not 1.
        /// </summary>
        const int OATRUE = -1;
        const int OAFALSE = 0x00000000;

        /// <summary>
        /// These values match the DirectShow filter states that IMediaControl.GetState returns.
        /// </summary>
        const int State_Stopped = 0;
        const int State_Paused = 1;
        const int State_Running = 2;

        public enum MediaStatus
        {
            None = 0,
            Stopped,
            Paused,
            Running
        }

        #region Member variables
        // Filter graph COM interfaces
        QuartzTypeLib.FilgraphManagerClass m_objFilterGraph = null;
        QuartzTypeLib.IBasicAudio m_objBasicAudio = null;
        QuartzTypeLib.IVideoWindow m_objVideoWindow = null;
        QuartzTypeLib.IMediaEvent m_objMediaEvent = null;
        QuartzTypeLib.IMediaEventEx m_objMediaEventEx = null;
        QuartzTypeLib.IMediaPosition m_objMediaPosition = null;
        QuartzTypeLib.IMediaControl m_objMediaControl = null;
        QuartzTypeLib.IMediaTypeInfo m_objMediaTypeInfo = null;

        MediaStatus m_CurrentStatus = MediaStatus.None;

        #endregion

        public DirectShowVideoPlayer()
        {

        }

        ~DirectShowVideoPlayer()
        {
            Stop();
        }

        /// <summary>
        /// Initializes the given media object with a media file pointed to by filename.
        /// </summary>
        /// <param name="fileName">File name of the media file</param>
        /// <returns>true-success, false-failure</returns>
        public bool Init(string fileName, IntPtr notifWindowHandle)
        {
            // Create a new FilterGraph Manager class
            m_objFilterGraph = new QuartzTypeLib.FilgraphManagerClass();
            try
            {
                if (m_objFilterGraph != null)
                {
                    // Cast the filter graph class to various COM interfaces
                    m_objBasicAudio = m_objFilterGraph as QuartzTypeLib.IBasicAudio;
                    m_objVideoWindow = m_objFilterGraph as QuartzTypeLib.IVideoWindow;
                    m_objMediaEvent = m_objFilterGraph as QuartzTypeLib.IMediaEvent;
                    m_objMediaEventEx = m_objFilterGraph as QuartzTypeLib.IMediaEventEx;
                    m_objMediaPosition = m_objFilterGraph as QuartzTypeLib.IMediaPosition;
                    m_objMediaControl = m_objFilterGraph as QuartzTypeLib.IMediaControl;
                    m_objMediaTypeInfo = m_objFilterGraph as QuartzTypeLib.IMediaTypeInfo;

                    // Render the file to create the video window
                    m_objFilterGraph.RenderFile(fileName);
                    // Graph events such as EC_COMPLETE are posted to the host's window as
                    // WM_GRAPHNOTIFY.
                    m_objMediaEventEx.SetNotifyWindow((int)notifWindowHandle, WM_GRAPHNOTIFY, 0);
                    // The cursor starts hidden over the video; call HideCursor(false) to show it
                    // again.
                    HideCursor(true);
                    return true;
                }
            }
            catch (Exception)
            {

            }
            // Reached only when RenderFile or an interface cast throws, so a failed Init leaves no
            // half-built graph behind.
            Stop();
            return false;
        }

        /// <summary>
        /// This method sets the parent window for the video to play.
        /// </summary>
        /// <param name="parentWindowHandle">Handle of the parent window</param>
        public void SetWindow(IntPtr parentWindowHandle)
        {
            if (m_objVideoWindow != null)
            {
                m_objVideoWindow.Owner = (int)parentWindowHandle;
                // WS_CHILD keeps the video window inside the owner's client area.
                m_objVideoWindow.WindowStyle = WS_CHILD | WS_CLIPCHILDREN;
                // Mouse and keyboard messages over the video are passed on to the parent window.
                m_objVideoWindow.MessageDrain = (int)parentWindowHandle;
                m_objVideoWindow.SetWindowForeground(OATRUE);
                m_objVideoWindow.Visible = OATRUE;
                m_objVideoWindow.AutoShow = OATRUE;
            }
        }

        /// <summary>
        /// This method sets the width and height of the video window which is embedded
        /// inside the given owner window.
        /// </summary>
        public void SetWindowSize(int width, int height)
        {
            if (m_objVideoWindow != null)
            {
                // Coordinates are relative to the owner's client area, so the video is placed at
                // its top-left corner.
                m_objVideoWindow.SetWindowPosition(0, 0, width, height);
            }
        }

        /// <summary>
        /// Gets the current position of the media file in pause/running state.
        /// </summary>
        /// <returns>Current position</returns>
        public double GetPos()
        {
            if (m_objMediaPosition != null)
            {
                // IMediaPosition reports time in seconds as a double.
                return m_objMediaPosition.CurrentPosition;
            }

            return 0;
        }

        /// <summary>
        /// Get the duration of the media file in seconds
        /// </summary>
        /// <returns>Duration in double</returns>
        public double GetLen()
        {
            if (m_objMediaPosition != null)
            {
                return m_objMediaPosition.Duration;
            }

            return 0;
        }

        /// <summary>
        /// This method sets the media filter at the given position
        /// </summary>
        /// <param name="pos">Current position</param>
        public void SetPos(double pos)
        {
            if (m_objMediaPosition != null)
            {
                // Seconds from the start of the media.
                m_objMediaPosition.CurrentPosition = pos;
            }
        }

        /// <summary>
        /// This method plays the media file
        /// </summary>
        public void Play()
        {
            if (m_objMediaControl != null)
            {
                m_objMediaControl.Run();
                IsStopped();
            }
        }

        /// <summary>
        /// This method pauses the media file.
        /// </summary>
        public void Pause()
        {
            if (m_objMediaControl != null)
            {
                m_objMediaControl.Pause();
            }
        }

        /// <summary>
        /// This method stops the media file
        /// </summary>
        public void Stop()
        {
            if (m_objMediaControl != null)
            {
                m_objMediaControl.Stop();
            }
           
            // Dropping every interface ends the session. From here on, all methods do nothing or
            // return their fallback values until Init is called again.
            m_objFilterGraph = null;
            m_objBasicAudio = null;
            m_objVideoWindow = null;
            m_objMediaEvent = null;
            m_objMediaEventEx = null;
            m_objMediaPosition = null;
            m_objMediaControl = null;
            m_objMediaTypeInfo = null;
            // Forces the runtime callable wrappers to be collected so the filter graph and the
            // open file go away now rather than at some later collection.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Sets the volume of the media file playing.
        /// </summary>
        public void SetVolume(double volume)
        {
            if (m_objBasicAudio != null)
            {
                // Maps a 0 to 100 scale onto IBasicAudio.Volume, which is in hundredths of a
                // decibel from -10000 (silent) to 0 (full). The cube makes the drop steeper near
                // the bottom: 100 gives 0, 50 gives -(50^3)/100 = -1250, and 0 gives -10000.
                double inverse = 0 - (volume - 100);
                double cube = Math.Pow(inverse, 3);
                m_objBasicAudio.Volume = (int)((-cube) / 100);
            }
        }

        /// <summary>
        /// This method set the balance based on speakers
        /// </summary>
        public void SetBalance(double balance)
        {
            if (m_objBasicAudio != null)
            {
                // IBasicAudio.Balance runs from -10000 (left only) to 10000 (right only), so a
                // balance of -100 to 100 covers the whole range; 25 gives 2500.
                m_objBasicAudio.Balance = (int)(balance * 100);
            }
        }

        /// <summary>
        /// Gets the video window width
        /// </summary>
        public int GetVideoWidth()
        {
            if (m_objFilterGraph != null)
            {
                return m_objFilterGraph.VideoWidth;
            }
            // Without a graph this returns a fixed 100, not a measured size.
            return 100;
        }

        /// <summary>
        /// Gets the video window height
        /// </summary>
        public int GetVideoHeight()
        {
            if (m_objFilterGraph != null)
            {
                return m_objFilterGraph.VideoHeight;
            }
            return 100;
        }

        /// <summary>
        /// This method check the state of the media file and returns 
        /// true if it is stopped.
        /// </summary>
        public bool IsStopped()
        {
            if (m_objMediaControl != null)
            {
                int intMediaState = 0;
                try
                {
                    // A timeout of 0 returns at once instead of waiting for a pending state change
                    // to finish.
                    m_objMediaControl.GetState(0, out intMediaState);
                    if (intMediaState == State_Stopped)
                    {
                        return true;
                    }
                }
                catch (Exception)
                {

                }

                return false;
            }
            // With no graph loaded, for example before Init or after Stop, the player counts as
            // stopped.
            return true;
        }

        /// <summary>
        /// This method hides and unhide the mouse cursor inside the video window.
        /// </summary>
        public void HideCursor(bool hideCursor)
        {
            if (m_objVideoWindow != null)
            {
                if (hideCursor == true)
                {
                    m_objVideoWindow.HideCursor(OATRUE);
                }
                else
                {
                    m_objVideoWindow.HideCursor(OAFALSE);
                }
            }
        }
    }
}
