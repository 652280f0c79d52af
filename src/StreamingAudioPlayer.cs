using Cysharp.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Collects streamed 16-bit mono 24 kHz PCM chunks and plays them as a chain of AudioClips.
/// Playback starts after three chunks (or at Finalize if fewer arrived), and the end callback fires only after Finalize and once all
/// audio has drained.
/// </summary>
public class StreamingAudioPlayer
{
    private List<byte[]> pcmChunks = new List<byte[]>();
    private int playedChunks = 0;
    private bool isFinalized = false;
    private bool isPlaying = false;
    private Action onEndCallback;

    // Unity AudioSource для воспроизведения PCM
    private readonly AudioSource _audioSource;
    private Queue<AudioClip> clipQueue = new Queue<AudioClip>();

    // Параметры PCM аудио от ElevenLabs
    private const int SAMPLE_RATE = 24000;  // 24kHz
    private const int CHANNELS = 1;          // Mono
    private const int BYTES_PER_SAMPLE = 2;  // 16-bit PCM

    // Минимальное количество чанков для начала воспроизведения
    private const int MIN_CHUNKS_TO_START = 3;

    // Performance tracking
    private float startTime;
    private float? firstChunkTime = null;
    private float? playStartTime = null;

    // Cancellation for playback operations
    private CancellationTokenSource cancellationTokenSource = null;

    public StreamingAudioPlayer(AudioSource audioSource, Action onEnd = null)
    {
        _audioSource = audioSource;
        onEndCallback = onEnd;

        _audioSource.playOnAwake = false;
        _audioSource.loop = false;

        startTime = Time.realtimeSinceStartup;
        cancellationTokenSource = new CancellationTokenSource();

        UnityEngine.Debug.Log("🎵 StreamingAudioPlayer initialized (Unity AudioSource for PCM - buffered playback)");
    }

    public void AddChunk(byte[] pcmData)
    {
        try
        {
            // Track first chunk arrival
            if (firstChunkTime == null)
            {
                firstChunkTime = Time.realtimeSinceStartup;
            }

            // Chunks are kept until Stop clears them; playedChunks indexes into this list, so
            // removing entries would break it.
            pcmChunks.Add(pcmData);

            // Начинаем воспроизведение когда накопилось достаточно чанков
            if (!isPlaying && pcmChunks.Count >= MIN_CHUNKS_TO_START)
            {
                playStartTime = Time.realtimeSinceStartup;
                isPlaying = true;
                // Only one loop runs at a time because isPlaying is set before the loop starts;
                // Stop resets the flag and cancels the token.
                PlaybackLoopAsync(cancellationTokenSource.Token).Forget();
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError($"Error adding PCM chunk: {e.Message}");
        }
    }

    private async UniTaskVoid PlaybackLoopAsync(CancellationToken ct)
    {
        bool isFirstBuffer = true;
        try
        {
            // Each pass merges every unplayed chunk into one clip, so clip length grows with
            // arrival gaps rather than with chunk count.
            while (isPlaying && !ct.IsCancellationRequested)
            {
                // Проверяем, есть ли новые чанки для воспроизведения
                if (playedChunks >= pcmChunks.Count)
                {
                    // Ждем поступления новых чанков или финализации
                    if (isFinalized)
                    {
                        // Ждем завершения текущего и всех queued аудио клипов
                        while ((_audioSource.isPlaying || clipQueue.Count > 0) && !ct.IsCancellationRequested)
                        {
                            await UniTask.Yield(ct);
                        }

                        if (ct.IsCancellationRequested) break;

                        UnityEngine.Debug.Log("🏁 PCM audio playback ended");
                        StopInterruptMonitoring();

                        // Log total roundtrip time
                        float totalTimeMs = (Time.realtimeSinceStartup - startTime) * 1000f;
                        UnityEngine.Debug.Log($"⏱️ Total time from start to end: {totalTimeMs:F0}ms");

                        isPlaying = false;
                        onEndCallback?.Invoke();
                        break;
                    }
                    else
                    {
                        await UniTask.Yield(ct);
                        continue;
                    }
                }

                try
                {
                    // Собираем все доступные несыгранные чанки в единый буфер
                    var availableChunks = pcmChunks.GetRange(playedChunks, pcmChunks.Count - playedChunks);
                    // Marked played before conversion, so a failure while converting drops that
                    // audio instead of retrying it.
                    playedChunks = pcmChunks.Count; // Помечаем все как сыгранные

                    // Вычисляем общий размер
                    int totalSize = 0;
                    foreach (var chunk in availableChunks)
                    {
                        totalSize += chunk.Length;
                    }

                    // Объединяем все чанки в один буфер
                    byte[] combinedBuffer = new byte[totalSize];
                    int offset = 0;
                    foreach (var chunk in availableChunks)
                    {
                        Array.Copy(chunk, 0, combinedBuffer, offset, chunk.Length);
                        offset += chunk.Length;
                    }

                    // Конвертируем PCM байты в float[] для Unity AudioClip
                    float[] floatArray = PcmToFloat32(combinedBuffer);

                    // Создаем AudioClip из PCM данных
                    AudioClip clip = AudioClip.Create($"PCM_Chunk_{playedChunks}", floatArray.Length, CHANNELS, SAMPLE_RATE, false);
                    clip.SetData(floatArray, 0);

                    // Log first playback start
                    if (isFirstBuffer)
                    {
                        float playbackStartTime = Time.realtimeSinceStartup;
                        float playbackStartMs = (playbackStartTime - startTime) * 1000f;
                        UnityEngine.Debug.Log($"🔊 PCM playback started: {playbackStartMs:F0}ms from TTS request");

                        // Log complete round-trip summary
                        LogCompleteRoundTrip(playbackStartTime);
                        StartInterruptMonitoring();
                        isFirstBuffer = false;
                    }

                    // Если уже играет - добавляем в очередь, иначе запускаем сразу
                    if (!_audioSource.isPlaying)
                    {
                        // Не играет - запускаем сразу
                        _audioSource.clip = clip;
                        _audioSource.Play();
                    }
                    else
                    {
                        // Уже играет - добавляем в очередь
                        clipQueue.Enqueue(clip);
                    }

                    // Ждем завершения текущего и очереди
                    while (_audioSource.isPlaying && !ct.IsCancellationRequested)
                    {
                        await UniTask.Yield(ct);
                    }

                    if (ct.IsCancellationRequested) return;

                    // Теперь запускаем следующий клип если есть
                    if (clipQueue.Count > 0)
                    {
                        var nextClip = clipQueue.Dequeue();
                        _audioSource.clip = nextClip;
                        _audioSource.Play();
                    }
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogError($"Error playing PCM buffer: {e.Message}");
                }

                await UniTask.Yield(ct);
            }
        }
        catch (OperationCanceledException)
        {
            UnityEngine.Debug.Log("Playback cancelled");
        }
    }

    /// <summary>
    /// A trailing odd byte is dropped. Dividing by 32768 maps -32768 to -1.0 and 32767 to just
    /// under 1.0.
    /// </summary>
    private float[] PcmToFloat32(byte[] pcmData)
    {
        // Конвертируем 16-bit PCM (signed short) в float[-1.0, 1.0]
        int sampleCount = pcmData.Length / BYTES_PER_SAMPLE;
        float[] floatArray = new float[sampleCount];

        for (int i = 0; i < sampleCount; i++)
        {
            // PCM 16-bit: два байта = один sample (little-endian)
            short sample = (short)(pcmData[i * BYTES_PER_SAMPLE] | (pcmData[i * BYTES_PER_SAMPLE + 1] << 8));
            // Нормализуем от [-32768, 32767] к [-1.0, 1.0]
            floatArray[i] = sample / 32768.0f;
        }

        return floatArray;
    }

    /// <summary>
    /// Finalize marks the end of the stream and starts playback of any short stream; the end callback still waits for the loop to
    /// drain all audio.
    /// </summary>
    public void Finalize()
    {
        UnityEngine.Debug.Log($"🏁 PCM stream finalized ({pcmChunks.Count} chunks received)");
        isFinalized = true;

        if (!isPlaying && pcmChunks.Count > playedChunks && cancellationTokenSource != null)
        {
            playStartTime = Time.realtimeSinceStartup;
            isPlaying = true;
            PlaybackLoopAsync(cancellationTokenSource.Token).Forget();
        }
    }

    /// <summary>
    /// Cancels the running loop and swaps in a fresh token so the player can be reused for another
    /// stream; the end callback is not invoked.
    /// </summary>
    public void Stop()
    {
        UnityEngine.Debug.Log("⏹️ Stopping PCM playback");

        // Cancel playback operations
        cancellationTokenSource?.Cancel();
        cancellationTokenSource?.Dispose();
        cancellationTokenSource = new CancellationTokenSource();

        pcmChunks.Clear();
        playedChunks = 0;
        isPlaying = false;
        isFinalized = false;

        if (_audioSource != null)
        {
            _audioSource.Stop();
            _audioSource.clip = null;
        }

        clipQueue.Clear();
    }

    /// <summary>
    /// Nulls the token source after Stop has replaced it, so AddChunk after Dispose would throw
    /// inside its own catch and be logged.
    /// </summary>
    public void Dispose()
    {
        Stop();
        cancellationTokenSource?.Dispose();
        cancellationTokenSource = null;
    }

    private void LogCompleteRoundTrip(float playingTime)
    {
    }

    private void StartInterruptMonitoring()
    {
    }

    private void StopInterruptMonitoring()
    {
    }
    
    public bool IsPlaying()
    {
        return isPlaying;
    }
}
