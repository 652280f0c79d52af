/*
 * Defines the contract for components that set up Addressables content loading: a load source, a
 * restartable initialization and a hook to prepare downloads before they start. It also carries a
 * shared helper that turns the running platform into the folder name used in embedded content
 * paths.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Core.Common;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace Core.S3
{
	public interface IAddressablesInitializer : IDisposable
	{
		LoadSource Source { get; }
		UniTask Reinitialize();
		UniTask<Res> PrepareSignedUrls(IList<IResourceLocation> resourceLocations, long downloadSize, CancellationToken cancellationToken);
		/// <summary>
		/// Editor and player on the same OS map to the same name. Any other platform returns null,
		/// which makes Path.Combine in callers throw ArgumentNullException.
		/// </summary>
		public static string GetPlatform()
		{
			switch (Application.platform)
			{
				case RuntimePlatform.Android:
					return "Android";
				case RuntimePlatform.WindowsPlayer:
					return "StandaloneWindows64";
				case RuntimePlatform.WindowsEditor:
					return "StandaloneWindows64";
				case RuntimePlatform.OSXPlayer:
					return "StandaloneOSX";
				case RuntimePlatform.OSXEditor:
					return "StandaloneOSX";
				case RuntimePlatform.IPhonePlayer:
					return "iOS";
				case RuntimePlatform.LinuxPlayer:
					return "StandaloneLinux";
				case RuntimePlatform.LinuxEditor:
					return "StandaloneLinux";
				case RuntimePlatform.WebGLPlayer:
					return "WebGL";
				default:
					return null;
			}
		}
	}
}
