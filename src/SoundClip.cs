using System;
using System.Windows.Media;

namespace ProductivityTimer
{
    /// <summary>
    /// A short sound over a MediaPlayer that is rewound by hand and played once or in a loop.
    /// </summary>
    public class SoundClip
    {
        private MediaPlayer player = new MediaPlayer();
        private bool looping = false;

        public SoundClip(Uri file)
        {
            player.Open(file);
            player.MediaEnded += player_MediaEnded;
        }

        public void Rewind()
        {
            player.Position = TimeSpan.Zero;
        }

        public void Play(bool loop)
        {
            looping = loop;
            player.Play();
        }

        private void player_MediaEnded(object sender, EventArgs e)
        {
            // A looping clip starts over from the beginning each time it ends.
            if (looping)
            {
                Rewind();
                player.Play();
            }
        }
    }
}
