/*
 * Watches for network failures reported through a shared exception signal and turns them into
 * offline and online `ConnectionSignal` dispatches. The first network-type failure while the
 * shared `Connected` flag is true sets the flag to false, dispatches `false`, and starts a
 * recovery loop. That loop waits for API info, then pings every two seconds until a ping succeeds,
 * dispatches `true` and restores the flag. `Dispose` stops recovery and unsubscribes.
 */
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using Core.Common;
using Core.PF.TitleData;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Supyrb;
using UnityEngine;
using UnityEngine.Networking;

namespace Core.Connection
{
	public partial class ConnectionController : IDisposable
	{
		private readonly PlayfabTitleData _titleData;
		private readonly ExceptionInNetworkModulesSignal _exceptionInNetworkModulesSignal;

		private CancellationTokenSource _recoveryCts;

		private static bool Connected
		{
			// Defaults to true when the key is unset, so the first network failure of a session
			// counts as going offline.
			get => SessionData.Get<bool>(SessionData.Key.Connected, true);
			set => SessionData.Set(SessionData.Key.Connected, value);
		}

		public ConnectionController(PlayfabTitleData titleData)
		{
			_titleData = titleData;

			Supyrb.Signals.Get(out _exceptionInNetworkModulesSignal);
			_exceptionInNetworkModulesSignal.AddListener(OnExceptionInNetworkModulesException);
		}

		private void OnExceptionInNetworkModulesException(string source, Exception exception)
		{
			if (!IsNetworkException(source, exception))
			{
				return;
			}

			// While already offline, further failures are ignored, so each outage dispatches
			// `false` once and starts one recovery.
			if (!Connected)
			{
				return;
			}

			Connected = false;

			Debug.Log("[ConnectionController] Dispatching offline signal");
			Supyrb.Signals.Get<ConnectionSignal>().Dispatch(false);

			// Cancels any earlier recovery loop so only one runs at a time.
			_recoveryCts?.Cancel();
			_recoveryCts = new CancellationTokenSource();
			Recovery(_recoveryCts.Token).Forget();
		}

		/// <summary>
		/// True for failures of the network itself (no connection, DNS, sockets, timeouts), found
		/// anywhere in the exception chain; a server's error answer or a bad payload is not one.
		/// </summary>
		private static bool IsNetworkException(string source, Exception exception)
		{
			// Walks the inner-exception chain, so a wrapper around a `SocketException` two levels
			// down still returns true.
			for (var e = exception; e != null; e = e.InnerException)
			{
				switch (e)
				{
					// Only a `ConnectionError` counts; a protocol error such as an HTTP 500 answer
					// falls through.
					case UnityWebRequestException webRequest when webRequest.Result == UnityWebRequest.Result.ConnectionError:
					case System.Net.WebException:
					case System.Net.Http.HttpRequestException:
					case SocketException:
					case NetworkInformationException:
					case TimeoutException:
						return true;
				}
			}

			return false;
		}

		private async UniTask Recovery(CancellationToken cancellationToken)
		{
			await UniTask.WaitUntil(() => _titleData.ApiInfo != null, PlayerLoopTiming.Update, cancellationToken);

			var access = new ApiAccess(_titleData.ApiInfo.GetEndpoint(), _titleData.ApiInfo.Key);

			while (true)
			{
				try
				{
					// The delay comes first, so the first ping happens two seconds after going
					// offline.
					await UniTask.Delay(TimeSpan.FromSeconds(2), false, PlayerLoopTiming.Update, cancellationToken);

					if (!await Ping(access, cancellationToken))
					{
						continue;
					}

					Debug.Log("[ConnectionController] Dispatching online signal");
					// The signal is dispatched before the flag is set, so listeners still read
					// `Connected` as false.
					Supyrb.Signals.Get<ConnectionSignal>().Dispatch(true);

					Connected = true;
					break;
				}
				catch (OperationCanceledException)
				{
					// Cancellation from `Dispose` or a newer recovery ends the loop; any other
					// exception is dropped and the loop retries.
					throw;
				}
				catch (Exception)
				{
				}
			}
		}

		private static async UniTask<bool> Ping(ApiAccess access, CancellationToken cancellationToken)
		{
			// A blank or whitespace-only endpoint falls back to the fixed default address.
			if (string.IsNullOrWhiteSpace(access.Endpoint))
			{
				return await PingDefault(cancellationToken);
			}

			try
			{
				var request = UnityWebRequest.Get($"{access.Endpoint}ping");
				request.SetRequestHeader("x-functions-key", access.ApiKey);
				var response = await request.SendWebRequest().ToUniTask(cancellationToken: cancellationToken);

				// Any other result, or an exception thrown while sending, yields false.
				if (response.result == UnityWebRequest.Result.Success)
				{
					return true;
				}
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception)
			{
			}

			return false;
		}

		private static async UniTask<bool> PingDefault(CancellationToken cancellationToken)
		{
			try
			{
				var request = UnityWebRequest.Get("www.msftncsi.com/ncsi.txt");
				var response = await request.SendWebRequest().ToUniTask(cancellationToken: cancellationToken);

				if (response.result == UnityWebRequest.Result.Success)
				{
					return true;
				}
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception)
			{
			}

			return false;
		}

		public void Dispose()
		{
			_recoveryCts?.Cancel();
			_recoveryCts?.Dispose();

			_exceptionInNetworkModulesSignal?.RemoveListener(OnExceptionInNetworkModulesException);
		}
	}
}
