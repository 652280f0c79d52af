/*
 * Routes spoken lines to scene characters and to the player's speaker, one phrase at a time. The
 * constructor parses each declaration into a name, a type code and a gender. It attaches a
 * SalsaSpeakerBehaviour to the scene object with that name, or uses an empty behaviour when no
 * such object exists. SpeakPhrases only enqueues. Each UpdateQueue call starts the next queued
 * phrase while _speaker is not speaking, and once the queue is empty it speaks the single pending
 * hint through the hint speaker. SpeakHint overwrites that pending hint, so only the latest one is
 * kept.
 */
using System;
using System.Collections.Generic;
using Core.Common;
using Core.SpeechKit;
using Cysharp.Threading.Tasks;
using Modules.Type3.Common;
using UnityEngine;

namespace Modules.Type3.Speakers
{
    public class SpeakersManager
    {
        /// <summary>
        /// Pairs of speaker id and text, where "Player" routes to _speaker.
        /// </summary>
        private readonly Queue<(string, string)> _speechQueue = new Queue<(string, string)>();

        private readonly Dictionary<string, ISpeakerBehaviour> _speakers;

        private string _hintSpeakerId;

        private string _nextHintText;

        private readonly Subtitles _subtitles;

        private readonly Speaker _speaker;

        public SpeakersManager(
            IEnumerable<string> speakersDeclaration,
            Subtitles subtitles,
            Speaker speaker,
            Transform lookTarget)
        {
            _speaker = speaker;
            _subtitles = subtitles;

            _speakers = new Dictionary<string, ISpeakerBehaviour>();
            speakersDeclaration.ForEach(declaration =>
            {
                var (name, type, gender) = Util.Get3ValuesFromString(declaration);

                // Any type code other than "A" or "P" throws and aborts construction.
                var characterType = type switch
                {
                    "A" => CharacterType.Assistant,
                    "P" => CharacterType.Patient,
                    _ => throw new ArgumentOutOfRangeException()
                };

                // For example, "0" gives Male, "1" or "2" gives Female, and a value that does not
                // parse falls back to Male.
                var genderType = int.TryParse(gender, out var genderId)
                    ? genderId == 0 ? CharacterGender.Male : CharacterGender.Female
                    : CharacterGender.Male;
                
                var speakerGameObject = GameObject.Find(name);
                
                ISpeakerBehaviour speaker = speakerGameObject != null
                    ? speakerGameObject.AddComponent<SalsaSpeakerBehaviour>()
                    : new EmptySpeakerBehaviour();
                
                speaker.Initialize(characterType, genderType, _speaker, lookTarget);

                // A repeated name makes Add throw.
                _speakers.Add(name, speaker);
            });
        }

        public void SpeakPhrases(IEnumerable<(string, string)> phrases)
        {
            phrases.ForEach(_speechQueue.Enqueue);
        }

        private async UniTaskVoid SpeakPhrase((string, string) speechData)
        {
            if (_subtitles != null)
            {
                _subtitles.Show(speechData.Item2);
            }
            
            // A speaker id that is neither "Player" nor a declared name makes the dictionary
            // lookup throw.
            if (speechData.Item1 == "Player")
            {
                _speaker.SpeakPreloaded(speechData.Item2).Forget();
                await _speaker.WaitSpeaking();
            }
            else
            {
                await _speakers[speechData.Item1].Speak(speechData.Item2);
            }
            
            if (_subtitles != null)
            {
                _subtitles.Hide();
            }
        }

        public void SetHintSpeaker(string speakerId)
        {
            _hintSpeakerId = speakerId;
        }

        public void SpeakHint(string hintText)
        {
            _nextHintText = hintText;
        }

        public void CancelNextHint()
        {
            _nextHintText = null;
        }

        public void ToggleHeadLocking(string speakerName, bool value)
        {
            // An undeclared name throws here; empty behaviours ignore the request.
            if (_speakers[speakerName] is SalsaSpeakerBehaviour sb)
                sb.ToggleHeadLocking(value);
        }

        /// <summary>
        /// Clears queued phrases and the pending hint, so nothing resumes on the next UpdateQueue.
        /// </summary>
        public void Stop()
        {
            _speechQueue.Clear();
            _nextHintText = null;
            
            if (_subtitles != null)
            {
                _subtitles.Hide();
            }
            
            _speaker.StopSpeaking();
        }

        public void UpdateQueue()
        {
            if (_speaker.IsSpeaking)
                return;

            // Приоритет на выполнение очереди фраз
            if (_speechQueue.Count > 0)
            {
                SpeakPhrase(_speechQueue.Dequeue()).Forget();
                return;
            }

            // После выполнения всей очереди фраз начинаем проговаривать подсказку
            if (string.IsNullOrEmpty(_hintSpeakerId))
                return;

            // The hint is spoken only after the phrase queue has drained, and only if a hint
            // speaker was set.
            if (string.IsNullOrEmpty(_nextHintText))
                return;

            SpeakPhrase((_hintSpeakerId, _nextHintText)).Forget();
            // Clearing the hint after starting it makes each hint play once unless SpeakHint sets
            // it again.
            _nextHintText = null;
        }
    }
}
