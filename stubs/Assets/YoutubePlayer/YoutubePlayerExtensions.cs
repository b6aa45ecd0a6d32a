// Stand-in for the YoutubePlayer package's VideoPlayer extension: the video site can't be reached,
// so the page url is handed to the player as its url and the player plays.
using System.Threading.Tasks;
using UnityEngine.Video;

namespace YoutubePlayer
{
    public static class YoutubePlayerExtensions
    {
        public static Task PlayYoutubeVideoAsync(this VideoPlayer videoPlayer, string youtubeUrl)
        {
            videoPlayer.url = youtubeUrl;
            videoPlayer.Play();
            return Task.CompletedTask;
        }
    }
}
