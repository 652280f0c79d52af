// Stands in for the PlayFab SDK's entity-file models: a plain stand-in written from this program's callers.
using System;
using System.Collections.Generic;

namespace PlayFab.DataModels
{
    public class GetFilesRequest
    {
        public EntityKey Entity;
    }

    public class GetFilesResponse
    {
        public EntityKey Entity;
        public Dictionary<string, GetFileMetadata> Metadata;
        public int ProfileVersion;
    }

    public class GetFileMetadata
    {
        public string FileName;
        public string DownloadUrl;
        public string Checksum;
        public int Size;
        public DateTime LastModified;
    }

    /// <summary>
    /// The SDK's upload requests (initiate, finalize and abort) also carry a ProfileVersion, which
    /// these stub classes lack.
    /// </summary>
    public class InitiateFileUploadsRequest
    {
        public EntityKey Entity;
        public List<string> FileNames;
    }

    public class InitiateFileUploadsResponse
    {
        public EntityKey Entity;
        public int ProfileVersion;
        public List<InitiateFileUploadMetadata> UploadDetails;
    }

    public class InitiateFileUploadMetadata
    {
        public string FileName;
        public string UploadUrl;
    }

    public class FinalizeFileUploadsRequest
    {
        public EntityKey Entity;
        public List<string> FileNames;
    }

    public class FinalizeFileUploadsResponse
    {
        public EntityKey Entity;
        public Dictionary<string, GetFileMetadata> Metadata;
        public int ProfileVersion;
    }

    public class AbortFileUploadsRequest
    {
        public EntityKey Entity;
        public List<string> FileNames;
    }

    public class AbortFileUploadsResponse
    {
        public EntityKey Entity;
        public int ProfileVersion;
    }
}
