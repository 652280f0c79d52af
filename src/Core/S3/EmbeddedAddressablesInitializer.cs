/*
 * Serves Addressables content from catalogs and asset bundles embedded under StreamingAssets
 * instead of a remote server. The constructor installs a global id transform that sends each asset
 * bundle location to a local file, then starts initialization without awaiting it. Initialization
 * waits until the S3 config provider has a source, clears existing locators, maps each configured
 * catalog template to a local file of the same name, and loads them in order. On success Source
 * becomes S3; on failure the error is logged and an exception signal is dispatched. Reinitialize
 * cancels any run still in progress before starting a new one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Core.Common;
using Core.PF.TitleData;
using Core.Signals;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;

namespace Core.S3
{
	[UsedImplicitly]
	public sealed class EmbeddedAddressablesInitializer : IAddressablesInitializer
	{
		public LoadSource Source { get; private set; }

		CancellationTokenSource _initCts;
		private readonly IS3ConfigProvider _s3ConfigProvider;

		public EmbeddedAddressablesInitializer(IS3ConfigProvider s3ConfigProvider)
		{
			_s3ConfigProvider = s3ConfigProvider;
			// The transform is static on Addressables, so it applies to every location resolved
			// after construction, not only ones from these catalogs.
			Addressables.InternalIdTransformFunc = RedirectToLocal;
			Reinitialize().Forget();
		}

		private static string RedirectToLocal(IResourceLocation location)
		{
			// Only bundle ids are rewritten, keeping just the file name: an id ending in
			// "foo.bundle" becomes StreamingAssets/Embedded/Addressables/<platform>/foo.bundle.
			if (location.ResourceType != typeof(IAssetBundleResource))
				return location.InternalId;

			var fileName = Path.GetFileName(location.InternalId);
			return Path.Combine(Application.streamingAssetsPath, "Embedded", "Addressables", IAddressablesInitializer.GetPlatform(), fileName);

		}

		public async UniTask Reinitialize()
		{
			// Reset first so callers see None until a run succeeds; a failed run leaves it at
			// None.
			Source = LoadSource.None;
			_initCts?.Cancel();
			_initCts = new CancellationTokenSource();
			await Initialize(_initCts.Token);
		}

		private async UniTask Initialize(CancellationToken cancellationToken)
		{
			await UniTask.WaitWhile(() => _s3ConfigProvider.Source == LoadSource.None, cancellationToken: cancellationToken);

			// Dropping previous locators keeps a reinitialize from stacking catalogs on top of the
			// old ones.
			Addressables.ClearResourceLocators();
			var catalogPathTemplates = _s3ConfigProvider.S3Config.AddressablesConfig.GetCatalogsCurrentPathTemplates();
			var result = await LoadCatalogs(catalogPathTemplates, cancellationToken);
			if (result.IsErr(out var ex))
			{
				Debug.LogError($"[AddressablesS3] Failed to load from network, trying to load from cache: {ex}");
				Supyrb.Signals.Get<ExceptionInNetworkModulesSignal>().Dispatch(nameof(EmbeddedAddressablesInitializer), ex);
			}
			else
			{
				Source = LoadSource.S3;
				Debug.Log($"[AddressablesS3] Loaded from {Source}");
			}
		}

		public UniTask<Res> PrepareSignedUrls(IList<IResourceLocation> resourceLocations, long downloadSize,
			CancellationToken cancellationToken)
		{
			// Always succeeds and ignores its arguments.
			return UniTask.FromResult(Res.Ok());
		}

		private static async UniTask<Res> LoadCatalogs(IEnumerable<string> remoteCatalogPathsTemplates, CancellationToken cancellationToken)
		{
			try
			{
				var localCatalogPaths = remoteCatalogPathsTemplates
					.Select(catalogPathTemplate =>
					{
						var fileName = Path.GetFileName(catalogPathTemplate);
						return Path.Combine(Application.streamingAssetsPath, "Embedded", "Addressables", IAddressablesInitializer.GetPlatform(), fileName);
					}).ToList();

				// Catalogs load one after another; the first failure ends the loop and becomes the
				// error result.
				foreach (var localCatalogPath in localCatalogPaths)
					await Addressables.LoadContentCatalogAsync(localCatalogPath, true).ToUniTask(cancellationToken: cancellationToken);

				// Dispatched only after every catalog has loaded.
				Supyrb.Signals.Get<CacheValidationRequestSignal>().Dispatch(nameof(LoadCatalogs));
				return Res.Ok();
			}
			catch (Exception e)
			{
				// Cancellation is rethrown instead of becoming an error result, so Initialize
				// neither logs nor signals it.
				if (e is OperationCanceledException)
					throw;

				return e;
			}
		}

		public void Dispose()
		{
			_initCts?.Cancel();
			_initCts?.Dispose();
		}
	}
}
