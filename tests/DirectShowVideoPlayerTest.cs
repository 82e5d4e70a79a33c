/*
 * Tests the player through the calls a host makes, against the QuartzTypeLib stub's filter graph.
 * WriteAvi writes a bare AVI header with chosen timing and size for the stub's RenderFile to read.
 * GraphOf reaches into the player's private graph to check the values that the player's calls pass
 * down.
 */
using System;
using System.IO;
using System.Reflection;
using PlaybackExtensions;
using QuartzTypeLib;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Plays AVI files that the tests write, through the player as the host reaches it.
    /// </summary>
    public class DirectShowVideoPlayerTest
    {
        [Fact]
        public void PlaysAnAviFileAndFallsBackAfterStop()
        {
            IDirectShowVideoPlayer player = new DirectShowVideoPlayer();

            Assert.True(player.Init(WriteAvi(40000, 250, 320, 240), IntPtr.Zero));
            // The stub computes the length as 250 frames × 40000 µs / 1000000 = 10.0 s.
            Assert.Equal(10.0, player.GetLen());
            Assert.Equal(320, player.GetVideoWidth());
            Assert.Equal(240, player.GetVideoHeight());
            player.Play();
            Assert.False(player.IsStopped());
            player.SetPos(5.0);
            Assert.Equal(5.0, player.GetPos());

            player.Stop();
            // The stub's Stop only changes its state and keeps the duration and size, so the 0
            // length and the width of 100 asserted here come from the player itself.
            Assert.Equal(0.0, player.GetLen());
            Assert.Equal(100, player.GetVideoWidth());
            Assert.True(player.IsStopped());
        }

        [Fact]
        public void InitOnAMissingFileFailsAndLeavesThePlayerStopped()
        {
            IDirectShowVideoPlayer player = new DirectShowVideoPlayer();

            // The random name in the temp folder names a file that does not exist, so opening it
            // in the stub's RenderFile throws.
            Assert.False(player.Init(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".avi"), IntPtr.Zero));
            Assert.True(player.IsStopped());
            Assert.Equal(0.0, player.GetLen());
        }

        [Fact]
        public void VolumeAndBalanceAreScaledForTheGraph()
        {
            DirectShowVideoPlayer player = new DirectShowVideoPlayer();
            player.Init(WriteAvi(40000, 25, 16, 16), IntPtr.Zero);
            FilgraphManagerClass graph = GraphOf(player);

            player.SetVolume(100);
            Assert.Equal(0, graph.Volume);
            player.SetVolume(50);
            // 50 maps to -1250, not -5000, so the player's scaling from 0–100 to hundredths of a
            // decibel is not linear.
            Assert.Equal(-1250, graph.Volume);
            player.SetVolume(0);
            Assert.Equal(-10000, graph.Volume);
            player.SetBalance(25);
            // Balance is scaled by 100, so 25 gives 2500 on the stub's range of -10000 to 10000.
            Assert.Equal(2500, graph.Balance);
        }

        [Fact]
        public void GraphEventsGoToTheNotifyWindowAndTheVideoIntoTheParent()
        {
            DirectShowVideoPlayer player = new DirectShowVideoPlayer();
            player.Init(WriteAvi(40000, 25, 16, 16), new IntPtr(4343));
            FilgraphManagerClass graph = GraphOf(player);
            Assert.Equal(4343, graph.NotifyWindow);
            // WM_GRAPHNOTIFY, WM_APP + 1
            Assert.Equal(0x8001, graph.NotifyMessage);

            player.SetWindow(new IntPtr(4242));
            Assert.Equal(4242, graph.Owner);
            Assert.Equal(4242, graph.MessageDrain);
            // WS_CHILD | WS_CLIPCHILDREN
            Assert.Equal(0x42000000, graph.WindowStyle);
        }

        private static FilgraphManagerClass GraphOf(DirectShowVideoPlayer player)
        {
            // If the player's private field is renamed, GetField returns null and GraphOf throws a
            // NullReferenceException.
            FieldInfo field = typeof(DirectShowVideoPlayer).GetField("m_objFilterGraph", BindingFlags.NonPublic | BindingFlags.Instance);
            return (FilgraphManagerClass)field.GetValue(player);
        }

        /// <summary>
        /// Writes a RIFF AVI file holding only its header list with the main header.
        /// </summary>
        private static string WriteAvi(int microSecondsPerFrame, int totalFrames, int width, int height)
        {
            string fileName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".avi");
            using (BinaryWriter writer = new BinaryWriter(File.Create(fileName)))
            {
                // The "xxxx" chunk sizes are never checked, because RenderFile reads past every
                // size. Each character is ASCII and so is written as one byte, giving the 28 bytes
                // that RenderFile reads before the header's fields.
                writer.Write("RIFFxxxxAVI LISTxxxxhdrlavih".ToCharArray());
                // The avih chunk size is 14 ints × 4 bytes = 56.
                writer.Write(56);
                // The order follows RenderFile's reads. Index 0 is the time per frame, indexes 1–3
                // are skipped, index 4 is the total frames, indexes 5–7 are skipped (index 6 is
                // the stream count), index 8 is the width and index 9 is the height.
                int[] mainHeader = { microSecondsPerFrame, 0, 0, 0, totalFrames, 0, 1, 0, width, height, 0, 0, 0, 0 };
                foreach (int value in mainHeader)
                {
                    writer.Write(value);
                }
            }
            return fileName;
        }
    }
}
