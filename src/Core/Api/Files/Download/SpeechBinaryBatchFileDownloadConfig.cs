/*
 * Binary config for speech audio whose local path is LocalAudioDir joined to the relative key by
 * plain string concatenation, so any separator must come from one of the two parts.
 */
using Core.Common;

namespace Core.Api.Files.Download
{
    public sealed class SpeechBinaryBatchFileDownloadConfig : BinaryBatchFileDownloadConfig
    {
        public readonly string S3RelativeKey;
        
        public SpeechBinaryBatchFileDownloadConfig(string url, string s3RelativeKey) 
            : base(url, DirectoryPath.LocalAudioDir + s3RelativeKey)
        {
            S3RelativeKey = s3RelativeKey;
        }
    }
}
