/*
 * Checks that the media type comes from the file extension alone: photo, audio and video
 * extensions in any letter case, on Windows or Unix paths, and None for unknown or missing
 * extensions.
 */
using BrileTor.SystemFramework;
using Xunit;

namespace BrileTor.Tests.SystemFramework
{
    public class UtilsTests
    {
        /// <summary>
        /// .Mp3 and .AVI show the match ignores case, and the first row shows a Windows path works
        /// too.
        /// </summary>
        [Theory]
        [InlineData("c:\\photos\\IMG_0001.JPG", MediaType.Photo)]
        [InlineData("/photos/scan.tiff", MediaType.Photo)]
        [InlineData("/music/song.Mp3", MediaType.Audio)]
        [InlineData("/music/tune.mid", MediaType.Audio)]
        [InlineData("/video/clip.mpeg", MediaType.Video)]
        [InlineData("/video/CLIP.AVI", MediaType.Video)]
        [InlineData("/docs/readme.txt", MediaType.None)]
        [InlineData("/docs/noextension", MediaType.None)]
        public void MediaTypeComesFromTheExtension(string file, MediaType expected)
        {
            Assert.Equal(expected, Utils.GetMediaType(file));
        }
    }
}
