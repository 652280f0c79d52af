/*
 * Describes one flash-card media file by name and kind, and builds its download job. The source
 * URL is the books config's FlashCardsMedia path plus '/' and the file name, and the destination
 * is that same name under the local flash-card media directory.
 */
using Core.Api.Files.Download;
using Core.Common;
using TitleData = Core.PF.TitleData;

namespace CoreNonVr.FlashCards.Internal
{
    public class Media : IContent
    {
        public readonly string FileName;
        public readonly Type MediaType;
        
        public enum Type { Audio, Video, Image }

        public Media(string fileName, Type mediaType)
        {
            FileName = fileName;
            MediaType = mediaType;
        }

        public FileUpdateConfig GetFileUpdateConfig(TitleData.S3Config.Books booksConfig)
        {
            var sourceUrl = booksConfig.GetBooksCurrentPath()["FlashCardsMedia"] + '/' + FileName;
            
            var destPath = UnixPath.Combine(DirectoryPath.FlashCardsMedia, FileName);
            
            return new FileUpdateConfig(sourceUrl, destPath);
        }
    }
}
