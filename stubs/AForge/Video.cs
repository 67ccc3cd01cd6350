// AForge.Video kütüphanesinin yerine geçen taklit (NuGet burada sunmuyor): yalnızca kare olayı.
namespace AForge.Video
{
    using System;
    using System.Drawing;

    public delegate void NewFrameEventHandler(object sender, NewFrameEventArgs eventArgs);

    public class NewFrameEventArgs : EventArgs
    {
        public NewFrameEventArgs(Bitmap frame)
        {
            Frame = frame;
        }

        public Bitmap Frame { get; }
    }
}
