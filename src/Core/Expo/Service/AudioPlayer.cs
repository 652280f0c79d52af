/*
 * Downloads an Ogg Opus file by URL, decodes all of it into PCM and plays it through the assigned
 * AudioSource, finishing when the source stops playing. Each Play replaces the shared cancellation
 * source, so a later Play, Stop or Dispose ends an earlier call's wait. A cancelled call rethrows
 * the cancellation instead of returning an error result. AudioSource must be set before Play or it
 * returns an error.
 */
using System;
using System.Linq;
using Concentus.Oggfile;
using Concentus.Structs;
using Core.Common;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Core.Expo.Service
{
  public sealed class AudioPlayer : IDisposable
  {
    private System.Threading.CancellationTokenSource _cts;

    public AudioSource AudioSource { get; set; }

    public async UniTask<Res> Play(string audioUrl, Action<TimeSpan> onStartSpeaking)
    {
      // Cancelling the old token first makes an earlier Play still awaiting playback throw; this
      // call stops the source itself before taking it over.
      _cts?.Cancel();
      var cts = _cts = new System.Threading.CancellationTokenSource();

      if (AudioSource == null)
        return "[AudioPlayer] no audio source for speak";
      AudioSource.Stop();

      var result = await DownloadHelper.Download(audioUrl, _cts.Token);
      if (result.IsErr(out var err, out var localPath))
        return err;

      var clipResult = await ReadAudioClip(localPath);
      if (clipResult.IsErr(out var clipErr, out var clip))
        return clipErr;

      AudioSource.clip = clip;
      AudioSource.Play();
      onStartSpeaking?.Invoke(TimeSpan.FromSeconds(clip.length));

      try
      {
        await UniTask.WaitWhile(() => AudioSource.isPlaying, PlayerLoopTiming.Update, _cts.Token);
      }
      catch (Exception ex)
      {
        if (ex.IsOperationCanceledException())
        {
          // Only the call that still owns the current token stops the source; after a newer Play
          // has replaced _cts, that call owns the source and its clip must keep playing.
          if (_cts == cts)
            AudioSource?.Stop();
          throw;
        }

        return ex;
      }

      return Res.Ok();
    }

    public void Stop()
    {
      _cts?.Cancel();
    }

    private bool IsPlaying()
    {
      return AudioSource.isPlaying;
    }

    private static async UniTask<Res<AudioClip>> ReadAudioClip(string localPath)
    {
      try
      {
        await using var fileStream = new System.IO.FileStream(localPath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
        var decoder      = new OpusOggReadStream(new OpusDecoder(48000, 2), fileStream);
        var pcmChannels  = new System.Collections.Generic.List<float>();
        while (decoder.HasNextPacket)
        {
          var packet = decoder.DecodeNextPacket();

          // Packets the decoder returns as null are skipped, not counted as silence.
          if (packet != null)
            pcmChannels.AddRange(packet.Select(t => t * 3.0500823e-05f));
        }

        var pcmData = pcmChannels.ToArray();

        // Samples are interleaved left and right because both decoder and clip use two channels at
        // 48000 Hz, so 96000 floats give 48000 frames, one second of audio.
        var frames = pcmData.Length / 2;
        var clip = AudioClip.Create("DecodedOpus", frames, 2, 48000, false);
        clip.SetData(pcmData, 0);
        return clip;
      }
      catch (Exception e)
      {
        return e;
      }
    }

    public void Dispose()
    {
      Stop();
    }
  }
}
