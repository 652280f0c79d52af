/*
 * Describes one check-up media file by its name, its MIME type and a folder derived from the
 * check-up id. It maps that file to its local cache path and its remote download path, and loads
 * it as a Unity asset.
 */
namespace Core.Books.V2
{
	using System.IO;
	using Api.Files.Download;
	using Cysharp.Threading.Tasks;
	using Common;
	using Newtonsoft.Json;
	using UnityEngine;
	using BooksConfig = PF.TitleData.S3Config.Books;
	using Path = Common.UnixPath;

	public class MediaFileRef
	{
		[JsonProperty(PropertyName = "Mime")]
		public readonly string Mime;
		[JsonProperty(PropertyName = "Name")]
		public readonly string Name;
		[JsonProperty(PropertyName = "Folder")]
		public readonly string Folder;

		public string LocalPath =>
			Path.Combine(DirectoryPath.CheckUpMedia, Folder, Name);

		public MediaFileRef(string name, string checkUpId)
		{
			Name = name;
			Mime = GetMimeFromFileExtension(System.IO.Path.GetExtension(name));
			// The folder is the check-up id left-padded with zeros to 12 characters, so "42"
			// becomes "000000000042"; longer ids stay unchanged.
			Folder = checkUpId.PadLeft(12, '0');
		}

		private static string GetMimeFromFileExtension(string fileExtension)
		{
			// Matching is case-sensitive, so ".JPG" maps to "unknown", which
			// LoadLocalCheckUpMediaFile then reports as an error.
			return fileExtension switch
			{
				".mp4"                 => "video/mp4",
				".mp3"                 => "audio/mpeg",
				".wav"                 => "audio/wav",
				".jpg" or ".jpeg"      => "image/jpeg",
				".png"                 => "image/png",
				".gif"                 => "image/gif",
				_                      => "unknown",
			};
		}
		
		public FileUpdateConfig GetFileUpdateConfig(BooksConfig booksConfig)
		{
			// The remote file sits below the books path stored under "CheckupMediaV2", in the same
			// folder and with the same name as the local copy.
			var path = booksConfig.GetBooksCurrentPath()["CheckupMediaV2"];
			
			return new FileUpdateConfig(Path.Combine(path, Folder, Name), LocalPath);
		}
		
		public bool Exists()
		{
			return File.Exists(LocalPath);
		}

		public async UniTask<Res<Object>> LoadLocalCheckUpMediaFile(IMediaLoader mediaLoader)
		{
			if (Mime.Contains("video"))
			{
				// Video is not loaded here; the success result carries a null object.
				return Res<Object>.Ok(null);
			}
			else if (Mime.Contains("audio"))
			{
				return (await mediaLoader.LoadAudioClip(LocalPath))
					.Match(Res<Object>.Ok, Res<Object>.Err);
			}
			else if (Mime.Contains("image"))
			{
				return (await mediaLoader.LoadTexture2D(LocalPath))
					.Match(Res<Object>.Ok, Res<Object>.Err);
			}
			else return $"Unknown media type mime: {Mime}";
		}
	}
}
