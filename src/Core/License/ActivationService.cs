/*
 * Waits for the application-initialized signal and then for API access, and asks the backend for
 * this device's packs, key and expiry date. Activate posts a key and, when the server accepts it,
 * runs the same refresh. Every request goes through Post, which serializes the payload to JSON and
 * returns the reply's Output field. Each refresh replaces the pack list, key and date and raises
 * both events. Dispose removes the listener and cancels pending waits and requests.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Core.Books;
using Core.Common;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Supyrb;
using UnityEngine;

namespace Core.License
{
    /// <summary>
    /// The licence check. Keys are activated and the licensed packs are listed only by the licence
    /// server (the backend's "activate" and "packs" functions); nothing is granted locally, so
    /// without a server's approval the device has no packs and no key.
    /// </summary>
    public class ActivationService : ICallarixPackProvider, IDisposable
    {
        private readonly IApiAccessProvider _apiAccessProvider;
        /// <summary>
        /// The token is cancelled on Dispose. It ends the wait for API access and is passed to each
        /// backend request.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private readonly List<CallarixPack> _packs = new List<CallarixPack>();
        private readonly ApplicationInitializedSignal _applicationInitializedSignal;

        public event Action<List<CallarixPack>> OnAvailableCallarixPacksUpdate;
        public event Action<string, string> OnKeyInfoChange;

        public IReadOnlyList<CallarixPack> AvailableCallarixPacks => _packs;
        public string Key { get; private set; }
        public string ExpirationDate { get; private set; }

        public ActivationService(IApiAccessProvider apiAccessProvider)
        {
            _apiAccessProvider = apiAccessProvider;
            Supyrb.Signals.Get(out _applicationInitializedSignal);
            _applicationInitializedSignal.AddListener(OnApplicationInitialized);
        }

        // The sign-in may end after the books, so the request waits for the API access.
        private void OnApplicationInitialized() => UniTask.WaitUntil(() => _apiAccessProvider.Ready, cancellationToken: _cts.Token)
            .ContinueWith(() => UpdateAvailableCallarixPacks().Forget()).Forget();

        public async UniTask<Res> Activate(string key)
        {
            // A blank or whitespace key fails here without sending a request. Any other key is
            // trimmed before it is sent.
            if (string.IsNullOrWhiteSpace(key)) return Res.Err("Activation key is empty");

            var res = await Post("activate", new { Key = key.Trim(), DeviceId = SessionData.DeviceUid });
            if (res.IsErr(out Exception error, out var output)) return Res.Err(error);
            // Success must be present and true. A missing flag counts as a refusal, and the
            // server's Message, if there is one, becomes the error text.
            if (output?["Success"]?.Value<bool>() != true)
                return Res.Err(output?["Message"]?.ToString() ?? "Activation refused");

            // The refresh runs before Ok is returned, so the new key and packs reach the event
            // listeners first.
            await UpdateAvailableCallarixPacks();
            return Res.Ok();
        }

        /// <summary>Asks the licence server for this device's packs; any failure leaves none.</summary>
        public async UniTask UpdateAvailableCallarixPacks()
        {
            var packs = new List<CallarixPack>();
            string key = null, date = null;
            var res = await Post("packs", new { DeviceId = SessionData.DeviceUid });
            if (res.IsErr(out Exception error, out var output))
            {
                Debug.LogWarning($"[{nameof(ActivationService)}] No licensed packs: {error.Message}");
            }
            else if (output?["Success"]?.Value<bool>() == true)
            {
                // A missing Packs field keeps the empty list. An error or a false Success leaves
                // the packs empty and the key and date null.
                packs = output["Packs"]?.ToObject<List<CallarixPack>>() ?? packs;
                key = output["Key"]?.ToString();
                date = output["ExpirationDate"]?.ToString();
            }

            // The state is replaced even after a failure, so a failed refresh clears packs that an
            // earlier refresh had granted.
            _packs.Clear();
            _packs.AddRange(packs);
            Key = key;
            ExpirationDate = date;
            OnKeyInfoChange?.Invoke(Key, ExpirationDate);
            // Listeners get a copy, so changing it does not touch _packs.
            OnAvailableCallarixPacksUpdate?.Invoke(new List<CallarixPack>(_packs));
        }

        private async UniTask<Res<JToken>> Post(string function, object payload)
        {
            var accessOpt = _apiAccessProvider?.GetApiAccess() ?? Opt<ApiAccess>.None();
            if (!accessOpt.IsSome(out var access)) return Res<JToken>.Err("Licence server is not reachable: no access");

            return await BackendFunction.Post(access, function, JsonConvert.SerializeObject(payload), 60, nameof(ActivationService),
                text => JObject.Parse(text)["Output"], _cts.Token);
        }

        public void Dispose()
        {
            _applicationInitializedSignal?.RemoveListener(OnApplicationInitialized);
            _cts.Cancel();
        }
    }
}
