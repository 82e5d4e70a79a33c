using System;

namespace PlaybackExtensions
{
    /// <summary>
    /// Does the host program's part: plays the video file named on the command line through an
    /// IDirectShowVideoPlayer and prints what the player reports.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            IDirectShowVideoPlayer player = new DirectShowVideoPlayer();
            if (!player.Init(args[0], IntPtr.Zero))
            {
                Console.WriteLine("{0} cannot be played.", args[0]);
                return 1;
            }

            Console.WriteLine("Length: {0} s, video: {1} x {2}", player.GetLen(), player.GetVideoWidth(), player.GetVideoHeight());
            player.Play();
            Console.WriteLine("Playing, stopped: {0}", player.IsStopped());
            player.SetPos(player.GetLen() / 2);
            Console.WriteLine("Position: {0} s", player.GetPos());
            player.Pause();
            player.Stop();
            Console.WriteLine("Stopped: {0}", player.IsStopped());
            return 0;
        }
    }
}
