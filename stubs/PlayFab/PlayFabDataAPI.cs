// Stands in for the PlayFab SDK's entity-file API: a plain stand-in written from this program's callers.
// Files live under <data folder>/files/<EntityId>/; an upload goes to the file:// URL that InitiateFileUploads
// hands out (under <data folder>/uploads/<EntityId>/) and is committed by FinalizeFileUploads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using PlayFab.DataModels;
using PlayFab.Internal;
using B = PlayFab.Internal.LocalBackend;

namespace PlayFab
{
    public static class PlayFabDataAPI
    {
        /// <summary>
        /// Every method here ignores extraHeaders, while the PlayFab SDK sends these headers with
        /// the HTTP request it makes.
        /// </summary>
        public static void GetFiles(GetFilesRequest request, Action<GetFilesResponse> resultCallback,
            Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            B.Answer("/File/GetFiles", () =>
            {
                var account = Owner(request?.Entity);
                return new GetFilesResponse
                {
                    Entity = Key(account), Metadata = Metadata(account), ProfileVersion = account.ProfileVersion
                };
            }, resultCallback, errorCallback, customData);
        }

        public static void InitiateFileUploads(InitiateFileUploadsRequest request,
            Action<InitiateFileUploadsResponse> resultCallback, Action<PlayFabError> errorCallback,
            object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            B.Answer("/File/InitiateFileUploads", () =>
            {
                var account = Owner(request?.Entity);
                var names = Names(request.FileNames);
                if (names.Any(account.PendingUploads.Contains))
                    throw B.Error(PlayFabErrorCode.EntityFileOperationPending,
                        "An upload of this file is already pending; finalize or abort it first.");
                var details = new List<InitiateFileUploadMetadata>();
                foreach (var name in names)
                {
                    var path = B.UploadPath(account, name);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.Delete(path);
                    account.PendingUploads.Add(name);
                    details.Add(new InitiateFileUploadMetadata { FileName = name, UploadUrl = B.FileUrl(path) });
                }
                B.Save(account);
                return new InitiateFileUploadsResponse
                {
                    Entity = Key(account), ProfileVersion = account.ProfileVersion, UploadDetails = details
                };
            }, resultCallback, errorCallback, customData);
        }

        public static void FinalizeFileUploads(FinalizeFileUploadsRequest request,
            Action<FinalizeFileUploadsResponse> resultCallback, Action<PlayFabError> errorCallback,
            object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            B.Answer("/File/FinalizeFileUploads", () =>
            {
                var account = Owner(request?.Entity);
                var names = Names(request.FileNames);
                foreach (var name in names)
                {
                    if (!account.PendingUploads.Contains(name))
                        throw B.Error(PlayFabErrorCode.NoEntityFileOperationPending, $"No upload of {name} is pending.");
                    if (!File.Exists(B.UploadPath(account, name)))
                        throw B.Error(PlayFabErrorCode.FileNotFound, $"Nothing was uploaded for {name}.");
                }
                foreach (var name in names)
                {
                    var target = B.FilePath(account, name);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Move(B.UploadPath(account, name), target, true);
                    var bytes = File.ReadAllBytes(target);
                    account.Files[name] = new AccountRecord.FileEntry
                    {
                        Size = bytes.Length,
                        Checksum = Convert.ToHexString(MD5.HashData(bytes)).ToLowerInvariant(),
                        LastModified = DateTime.UtcNow
                    };
                    account.PendingUploads.Remove(name);
                }
                // The profile version only counts up here: no version the caller expects is
                // compared against it, whereas the PlayFab service refuses a finalize whose
                // expected profile version differs from the current one.
                account.ProfileVersion++;
                B.Save(account);
                return new FinalizeFileUploadsResponse
                {
                    Entity = Key(account), Metadata = Metadata(account), ProfileVersion = account.ProfileVersion
                };
            }, resultCallback, errorCallback, customData);
        }

        public static void AbortFileUploads(AbortFileUploadsRequest request,
            Action<AbortFileUploadsResponse> resultCallback, Action<PlayFabError> errorCallback,
            object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            B.Answer("/File/AbortFileUploads", () =>
            {
                var account = Owner(request?.Entity);
                var names = Names(request.FileNames);
                if (!names.All(account.PendingUploads.Contains))
                    throw B.Error(PlayFabErrorCode.NoEntityFileOperationPending, "No upload of these files is pending.");
                foreach (var name in names)
                {
                    account.PendingUploads.Remove(name);
                    File.Delete(B.UploadPath(account, name));
                }
                B.Save(account);
                return new AbortFileUploadsResponse { Entity = Key(account), ProfileVersion = account.ProfileVersion };
            }, resultCallback, errorCallback, customData);
        }

        // The signed-in player may work on its own title-player entity only.
        private static AccountRecord Owner(EntityKey entity)
        {
            var account = B.SignedIn();
            if (entity == null || string.IsNullOrEmpty(entity.Id))
                throw B.Error(PlayFabErrorCode.InvalidParams, "Entity is required.", "Entity");
            if (entity.Id != account.EntityId || (entity.Type != null && entity.Type != account.EntityType))
                throw B.Error(PlayFabErrorCode.NotAuthorized, "The caller may not access this entity's files.");
            return account;
        }

        private static List<string> Names(List<string> fileNames)
        {
            if (fileNames == null || fileNames.Count == 0)
                throw B.Error(PlayFabErrorCode.InvalidParams, "FileNames is required.", "FileNames");
            foreach (var name in fileNames)
            {
                if (string.IsNullOrWhiteSpace(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 ||
                    name == "." || name == "..")
                    throw B.Error(PlayFabErrorCode.InvalidParams, $"Invalid file name: {name}", "FileNames");
            }
            return fileNames.Distinct().ToList();
        }

        private static EntityKey Key(AccountRecord account) =>
            new EntityKey { Id = account.EntityId, Type = account.EntityType };

        private static Dictionary<string, GetFileMetadata> Metadata(AccountRecord account) =>
            account.Files.ToDictionary(p => p.Key, p => new GetFileMetadata
            {
                FileName = p.Key,
                DownloadUrl = B.FileUrl(B.FilePath(account, p.Key)),
                Checksum = p.Value.Checksum,
                Size = p.Value.Size,
                LastModified = p.Value.LastModified
            });
    }
}
