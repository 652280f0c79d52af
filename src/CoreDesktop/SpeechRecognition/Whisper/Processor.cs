using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Core.Common;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Unity.Collections;
using Unity.InferenceEngine;
using UnityEngine;

namespace CoreDesktop.SpeechRecognition.Whisper
{
    /// <summary>
    /// Runs Whisper as GPU workers (spectrogram, encoder, two decoders) plus an argmax pass. It
    /// turns one recorded clip into text by picking the most likely token at each step.
    /// </summary>
    public class Processor : IDisposable
    {
        /// <summary>
        /// Caps the prompt plus generated tokens. The loop stops one slot short, so at most 99
        /// entries (indexes 0 to 98) are ever filled.
        /// </summary>
        const int MaxTokens = 100;
        /// <summary>
        /// Special token ids are written straight into the decoder input, so they must match the
        /// vocabulary of the loaded model files.
        /// </summary>
        const int EndOfText = 50257;
        const int StartOfTranscript = 50258;
        const int Transcribe = 50359;
        const int Translate = 50358;
        const int NoTimeStamps = 50363;
        const int StartTime = 50364;

        /// <summary>
        /// Written as the second prompt token, so it must be a token id in the model's vocabulary.
        /// </summary>
        int _whisperLanguageCode;

        //Special token IDs to whitespace
        readonly int[] _whiteSpaceCharacters = new int[256];

        // Tokens: Pre-computed array of tokens to UTF8 symbols
        string[] _tokens;

        //Control the number of tokens the model can output
        //We need to max this out when we pre-allocate the output tensor
        int _tokenCount;
        NativeArray<int> _outputTokens;

        //Special output for our transcription: This is passed between method iterations
        string _outputString = "";

        // These all change on inference
        Tensor<float> _encodedAudio;
        /// <summary>
        /// Holds the token predicted by the previous step. It feeds the second decoder and is only
        /// appended to _outputTokens on the following step.
        /// </summary>
        NativeArray<int> _lastToken;
        Tensor<int> _lastTokenTensor;
        Tensor<int> _tokensTensor;
        Tensor<float> _audioInput;

        // These are constant and all can be pre-computed before the inference runs
        Worker _decoder1;
        Worker _decoder2;
        Worker _encoder;
        Worker _spectrogram;
        Worker _argmax;

        // The path to the resources directory for inputs and the Whisper model
        private static readonly string ResourcesFolder = Application.persistentDataPath + "/Resources/SpeechRecognition/whisper/";

        CancellationTokenSource _cts;
        public bool Transcribing { get; private set; }
        public event Action<string> OnTranscriptionResult; // Event to notify when the transcription result is ready
        WhisperRecorder _whisperRecorder;

        /// <summary>
        /// Returns any exception instead of throwing. The recorder is subscribed before the models
        /// load, so on failure the caller must still call Dispose to unsubscribe.
        /// </summary>
        public Res Init(WhisperRecorder whisperRecorder, LanguageModel currentLanguage)
        {
            try
            {
                _whisperLanguageCode = currentLanguage.DesktopSpeechRecognitionConfig.WhisperCode;
                _whisperRecorder = whisperRecorder;
                _whisperRecorder.OnAudioRecorded += WhisperRecorderOnAudioRecorded;

                // Pre-compute possible whitespace characters
                // Used for replacing special characters in the output string
                SetupWhiteSpaceShifts();

                // Read in our tokens from our JSON file in the resources folder.
                GetTokens();

                // We have a four part model we need to run our input through
                // So we set four workers up

                // Decoder 1: runs decoder_model.sentis. Each iteration just decodes the audio
                _decoder1 = new Worker(ModelLoader.Load(ResourcesFolder + "decoder_model.sentis"),
                                        BackendType.GPUCompute);

                // Decoder 2: Runs decoder_with_past_model.sentis. Uses KV cache for faster inference
                _decoder2 = new Worker(ModelLoader.Load(ResourcesFolder + "decoder_with_past_model.sentis"),
                    BackendType.GPUCompute);


                // Setup our ArgMax function as an FX Pass
                // This is a separate shader that tells us which token is most likely
                FunctionalGraph graph = new FunctionalGraph();
                // 51865 must equal the width of the decoder logits, or the argmax input will not
                // fit.
                FunctionalTensor tensor = graph.AddInput(DataType.Float, new DynamicTensorShape(1, 1, 51865));
                // Reduces over the last axis without keeping it, giving one token id for batch 1,
                // sequence 1.
                FunctionalTensor result = Functional.ArgMax(tensor, -1, false);

                Model model = graph.Compile(result);
                _argmax = new Worker(model, BackendType.GPUCompute);

                // Encoder: Runs encoder_model.sentis
                // Turns the output of the spectrogram from the spectrogram model into useful data for our decoder model
                _encoder = new Worker(ModelLoader.Load(ResourcesFolder + "encoder_model.sentis"),
                                        BackendType.GPUCompute);

                // Spectrogram: Runs logmel_spectrogram.sentis
                // Turns our input audio into a log-mel spectrogram. https://github.com/openai/whisper/discussions/1762
                _spectrogram = new Worker(ModelLoader.Load(ResourcesFolder + "logmel_spectrogram.sentis"),
                                            BackendType.GPUCompute);

                // These buffers are reused for every iteration, so we pre-allocate them once
                _outputTokens = new NativeArray<int>(MaxTokens, Allocator.Persistent, NativeArrayOptions.ClearMemory);
                _lastToken = new NativeArray<int>(1, Allocator.Persistent);
                // Allocated at the full MaxTokens so each step can Reshape to the current count
                // without a new buffer. Pinning keeps it on the GPU backend that
                // dataOnBackend.Upload writes to.
                _tokensTensor = new Tensor<int>(new TensorShape(1, MaxTokens), true);
                _tokensTensor.Pin();
                _lastTokenTensor = new Tensor<int>(new TensorShape(1, 1), true);
                _lastTokenTensor.Pin();
            }
            catch (Exception e)
            {
                return e;
            }
            return Res.Ok();
        }

        /// <summary>
        /// A new clip cancels the pending readback of the previous one. Both runs share the same
        /// buffers and workers.
        /// </summary>
        void WhisperRecorderOnAudioRecorded(float[] data, int numSamples)
        {
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            Transcribing = true;
            RecorderOnAudioRecordedAsync(data, numSamples, _cts.Token).Forget();
        }

        /// <summary>
        /// Encodes the audio once, then decodes until EndOfText or the token limit and raises the
        /// text, which may be empty. If cancelled, the awaited step throws and no result is raised
        /// for that clip.
        /// </summary>
        async UniTask RecorderOnAudioRecordedAsync(float[] data, int numSamples, CancellationToken cancellationToken)
        {
            _outputString = "";
            // The recorder always passes 16000 * 30 = 480000 samples here.
            _audioInput?.Dispose();
            _audioInput = new Tensor<float>(new TensorShape(1, numSamples), data);

            // Pre-initialise the array with the start tokens
            // StartOfTranscript: 50258 - Initialise the model
            // The language code of the current language
            // Transcribe: 50359 - Transcribe rather than translate
            _outputTokens[0] = StartOfTranscript;
            _outputTokens[1] = _whisperLanguageCode;
            _outputTokens[2] = Transcribe;
            _tokenCount = 3; // We start with 3 tokens

            // Run our spectrogram, then send the output to the model to encode
            _spectrogram.Schedule(_audioInput);

            // Peek at the GPU output from the spectrum model
            var spectrum = _spectrogram.PeekOutput() as Tensor<float>;
            // Work is only queued on the GPU here. Nothing is read back until the argmax result is
            // awaited.
            _encoder.Schedule(spectrum);

            // Here we pull the encoded audio data out of the model so that
            // the decoder can re-use it on each iteration of the loop.
            _encodedAudio = _encoder.PeekOutput() as Tensor<float>;


            _tokensTensor.Reshape(new TensorShape(1, _tokenCount));
            _tokensTensor.dataOnBackend.Upload<int>(_outputTokens, _tokenCount);

            // The first decoder sees only the three prompt tokens. NoTimeStamps is held back as
            // the pending token and appended on the first step.
            _lastToken[0] = NoTimeStamps;
            _lastTokenTensor.dataOnBackend.Upload<int>(_lastToken, 1);

            while (Transcribing)
            {
                // Each step writes at index _tokenCount, so stopping at 99 keeps the last write at
                // index 98 and inside the buffer.
                if (_tokenCount >= _outputTokens.Length - 1)
                {
                    // We have run out of output tokens
                    // This means no EOS token yet so truncate the response
                    break;
                }

                await InferenceStep(cancellationToken);
            }
            OnTranscriptionResult?.Invoke(_outputString);
        }


        // Replace Unity's standard whitespace characters with Unicode code points that will fit into spaces
        void SetupWhiteSpaceShifts()
        {
            // n advances only for qualifying characters. That fills 68 entries (0–32, 127–160,
            // then 173), and the rest stay zero.
            for (int i = 0, n = 0; i < 256; i++)
            {
                if (IsWhiteSpace((char)i))
                {
                    _whiteSpaceCharacters[n++] = i;
                }
            }
        }

        // Characters that are not printed directly in tokens are treated as shifted whitespace
        static bool IsWhiteSpace(char c)
        {
            // True for everything outside '!'..'~', '¡'..'¬' and '®'..'ÿ'. Below 256 that is
            // 33 + 34 + 1 = 68 values.
            return !(c is >= '!' and <= '~' or >= '\u00A1' and <= '\u00AC' or >= '\u00AE' and <= '\u00FF' or '\uFFFD');
        }

        // Turn our vocab.json file into an array of "vocab", containing individual tokens mapped to Unity's whitespace system
        void GetTokens()
        {
            // Parse the JSON into a dictionary of <Token, index>
            // Where index is also the output from Whisper model
            // e.g. { 'cat', 5283 } <- 5283 is output, cat is its encoding
            Dictionary<string, int> vocab =
                JsonConvert.DeserializeObject<Dictionary<string, int>>(File.ReadAllText(ResourcesFolder + "vocab.json"));

            // Populate an array with each token token
            _tokens = new string[vocab.Count];

            // Go through our dictionary vocab and add save each item into the _tokens array
            foreach (KeyValuePair<string, int> item in vocab) _tokens[item.Value] = item.Key;
        }


        /// <summary>
        /// One greedy step. The full-prefix decoder builds the KV cache, the cached decoder takes
        /// it with the pending token, and argmax picks the next id.
        /// </summary>
        async UniTask InferenceStep(CancellationToken cancellationToken)
        {
            // Pass our data into the inference engine for the first decoder
            _decoder1.SetInput("input_ids", _tokensTensor);
            _decoder1.SetInput("encoder_hidden_states", _encodedAudio);

            _decoder1.Schedule();

            // Get our outputs and cast it back to a tensor, so we can flow the results into our next decoding step

            // We have four sets of KV Cache tensors, one per layer
            // We only pass the 'decoder' tokens. Whisper will remember things it's already
            // heard, but it doesn't need them passed back in
            var presentDecoderKey0 = _decoder1.PeekOutput("present.0.decoder.key") as Tensor<float>;
            var presentDecoderValue0 = _decoder1.PeekOutput("present.0.decoder.value") as Tensor<float>;

            var presentDecoderKey1 = _decoder1.PeekOutput("present.1.decoder.key") as Tensor<float>;
            var presentDecoderValue1 = _decoder1.PeekOutput("present.1.decoder.value") as Tensor<float>;

            var presentDecoderKey2 = _decoder1.PeekOutput("present.2.decoder.key") as Tensor<float>;
            var presentDecoderValue2 = _decoder1.PeekOutput("present.2.decoder.value") as Tensor<float>;

            var presentDecoderKey3 = _decoder1.PeekOutput("present.3.decoder.key") as Tensor<float>;
            var presentDecoderValue3 = _decoder1.PeekOutput("present.3.decoder.value") as Tensor<float>;

            // The KV Cache cross tensors don't change, but we still have to pass them
            // back in each step.
            var presentEncoderKey0 = _decoder1.PeekOutput("present.0.encoder.key") as Tensor<float>;
            var presentEncoderValue0 = _decoder1.PeekOutput("present.0.encoder.value") as Tensor<float>;

            var presentEncoderKey1 = _decoder1.PeekOutput("present.1.encoder.key") as Tensor<float>;
            var presentEncoderValue1 = _decoder1.PeekOutput("present.1.encoder.value") as Tensor<float>;

            var presentEncoderKey2 = _decoder1.PeekOutput("present.2.encoder.key") as Tensor<float>;
            var presentEncoderValue2 = _decoder1.PeekOutput("present.2.encoder.value") as Tensor<float>;

            var presentEncoderKey3 = _decoder1.PeekOutput("present.3.encoder.key") as Tensor<float>;
            var presentEncoderValue3 = _decoder1.PeekOutput("present.3.encoder.value") as Tensor<float>;

            // Pass our data into the inference engine for our second decoding step, with the KV Cache
            _decoder2.SetInput("input_ids", _lastTokenTensor);

            _decoder2.SetInput("past_key_values.0.decoder.key", presentDecoderKey0);
            _decoder2.SetInput("past_key_values.0.decoder.value", presentDecoderValue0);

            _decoder2.SetInput("past_key_values.1.decoder.key", presentDecoderKey1);
            _decoder2.SetInput("past_key_values.1.decoder.value", presentDecoderValue1);

            _decoder2.SetInput("past_key_values.2.decoder.key", presentDecoderKey2);
            _decoder2.SetInput("past_key_values.2.decoder.value", presentDecoderValue2);

            _decoder2.SetInput("past_key_values.3.decoder.key", presentDecoderKey3);
            _decoder2.SetInput("past_key_values.3.decoder.value", presentDecoderValue3);

            _decoder2.SetInput("past_key_values.0.encoder.key", presentEncoderKey0);
            _decoder2.SetInput("past_key_values.0.encoder.value", presentEncoderValue0);

            _decoder2.SetInput("past_key_values.1.encoder.key", presentEncoderKey1);
            _decoder2.SetInput("past_key_values.1.encoder.value", presentEncoderValue1);

            _decoder2.SetInput("past_key_values.2.encoder.key", presentEncoderKey2);
            _decoder2.SetInput("past_key_values.2.encoder.value", presentEncoderValue2);

            _decoder2.SetInput("past_key_values.3.encoder.key", presentEncoderKey3);
            _decoder2.SetInput("past_key_values.3.encoder.value", presentEncoderValue3);

            _decoder2.Schedule();

            // This is our prediction from the decoder pass
            // We could send this to the CPU and pluck out the result, but if we're using the GPU it applies differently to each platform
            // On some mobile GPUs, we may cause the device to fall back to CPU-only unnecessarily
            // https://docs.unity3d.com/Packages/com.unity.sentis@1.4/manual/upload-and-download-data.html
            var logits = _decoder2.PeekOutput("logits") as Tensor<float>;

            // Use this intermediate model pass to pick out the most likely token output from the model
            _argmax.Schedule(logits);

            // Read the most likely token back from the GPU without blocking
            using var t = await _argmax.PeekOutput().ReadbackAndCloneAsync().AsUniTask().AttachExternalCancellation(cancellationToken) as Tensor<int>;
            var id = t[0];

            // Commits the previous pending token before replacing it. The prefix tensor therefore
            // always lags one token behind _lastToken.
            _outputTokens[_tokenCount] = _lastToken[0];
            _lastToken[0] = id;
            _tokenCount++;

            _tokensTensor.Reshape(new TensorShape(1, _tokenCount));
            _tokensTensor.dataOnBackend.Upload<int>(_outputTokens, _tokenCount);

            _lastTokenTensor.dataOnBackend.Upload<int>(_lastToken, 1);

            // Finish transcribing on EndOfText token
            if (id == EndOfText)
            {
                Transcribing = false;
                return;
            }

            // Tokens outside the vocabulary are skipped
            if (id < _tokens.Length)
            {
                _outputString += GetUnicodeText(_tokens[id]);
            }
        }


        /// <summary>
        /// Tokens are byte-level strings. Shifting down gives one char per byte, Latin-1 turns
        /// those into raw bytes, and UTF-8 decodes them. Each token is decoded on its own.
        /// </summary>
        string GetUnicodeText(string text)
        {
            var bytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(ShiftCharacterDown(text));
            return Encoding.UTF8.GetString(bytes);
        }


        // Note that this doesn't handle the specific CJK tokenising change Whisper link here: 
        // https://github.com/huggingface/transformers/pull/23924/commits/b19895a3b36c96d967edaf9ab9353961b4bb526b
        // This change in particular is the reason other example apps are adding extra loops for Kanji, you can change it on the model side easily enough
        // This also doesn't change Thai at all, this should also have it's own change
        string ShiftCharacterDown(string text)
        {
            string outText = "";
            foreach (char t in text)
            {
                // Chars up to 256 pass through, and higher ones map back through the table. For
                // example, 288 -> index 32 -> ' ' and 289 -> index 33 -> 127.
                outText += t <= 256 ? t : (char)_whiteSpaceCharacters[t - 256];
            }

            return outText;
        }

        /// <summary>
        /// Unsubscribes first so no new clip starts while workers and buffers are released.
        /// Disposing workers and tensors frees their GPU memory.
        /// </summary>
        public void Dispose()
        {
            if (_whisperRecorder != null)
                _whisperRecorder.OnAudioRecorded -= WhisperRecorderOnAudioRecorded;

            // Make sure to tidy up after ourselves so we don't leak VRAM
            _decoder1?.Dispose();
            _decoder2?.Dispose();
            _encoder?.Dispose();
            _spectrogram?.Dispose();
            _argmax?.Dispose();

            // Clean up our buffers
            _audioInput?.Dispose();
            _lastTokenTensor?.Dispose();
            _tokensTensor?.Dispose();
            _outputTokens.Dispose();
            _lastToken.Dispose();
            _encodedAudio?.Dispose();

            _cts?.Cancel();
        }
    }
}
