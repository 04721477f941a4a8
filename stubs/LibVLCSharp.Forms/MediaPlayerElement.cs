/*
 * Stand-in for LibVLCSharp.Forms, which is not served: MediaPlayerElement and PlaybackControls.
 * Playback is the real LibVLCSharp over the machine's libvlc; the element takes the decoded frames
 * into memory through libvlc's video callbacks, in place of a native video view.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using LibVLCSharp.Shared;
using Xamarin.Forms;


namespace LibVLCSharp.Forms.Shared
{
    public class PlaybackControls : View
    {
        public bool IsAspectRatioButtonVisible { get; set; } = true;
        public bool IsStopButtonVisible { get; set; } = true;
        public bool IsTracksButtonVisible { get; set; } = true;
        public bool IsLockButtonVisible { get; set; } = true;
    }

    public class MediaPlayerElement : View
    {
        MediaPlayer mediaPlayer;
        IntPtr frame;
        readonly MediaPlayer.LibVLCVideoFormatCb format;
        readonly MediaPlayer.LibVLCVideoLockCb lockFrame;
        readonly MediaPlayer.LibVLCVideoCleanupCb cleanup;

        public MediaPlayerElement()
        {
            format = Format;
            lockFrame = Lock;
            cleanup = Cleanup;
        }

        public PlaybackControls PlaybackControls { get; set; }

        public MediaPlayer MediaPlayer
        {
            get => mediaPlayer;
            set
            {
                mediaPlayer = value;
                mediaPlayer.SetVideoFormatCallbacks(format, cleanup);
                mediaPlayer.SetVideoCallbacks(lockFrame, null, null);
            }
        }

        /// <summary>Takes frames as 32-bit RGB at the video's own size.</summary>
        uint Format(ref IntPtr opaque, IntPtr chroma, ref uint width, ref uint height, ref uint pitches, ref uint lines)
        {
            Marshal.Copy(Encoding.ASCII.GetBytes("RV32"), 0, chroma, 4);
            pitches = width * 4;
            lines = height;
            frame = Marshal.AllocHGlobal((int)(pitches * lines));
            return 1;
        }

        IntPtr Lock(IntPtr opaque, IntPtr planes)
        {
            Marshal.WriteIntPtr(planes, frame);
            return IntPtr.Zero;
        }

        void Cleanup(ref IntPtr opaque)
        {
            Marshal.FreeHGlobal(frame);
            frame = IntPtr.Zero;
        }
    }
}
