/*
 * Drives the module's on-screen UI for a Type3Controller: a fading hint panel, a set of option
 * buttons under root, an exam panel with optional audio or image media, and a check-up hint panel
 * that hides itself after a delay. Init must run before any button is clicked, since the button
 * listeners and the close button use the controller. Showing buttons or an exam turns the cursor
 * on through ToggleCursorSignal, and hiding them turns it off. _lastHintSource tracks which caller
 * owns the hint.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Core.Books;
using Core.Common;
using Core.Signals;
using Core.UI;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Modules.Type3.Interactables;
using Modules.Type3.Statuses;
using Supyrb;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Modules.Type3.View
{
    public class Type3View : MonoBehaviour, IType3View
    {
        [SerializeField] public GameObject canvas;
        [SerializeField] public Transform root;
        [SerializeField] public Button closeButton;
        [SerializeField] public GameObject hintPanel;
        [SerializeField] public TextMeshProUGUI hintText;
        [SerializeField] public TextButton buttonPrefab;

        [Header( "Exam" )] 
        [SerializeField] public GameObject examPanel;
        [SerializeField] public Button examCloseButton;
        [SerializeField] public TextMeshProUGUI examHeaderText;
        [SerializeField] public TextMeshProUGUI examDescriptionText;
        [SerializeField] public Transform examContent;
        [SerializeField] public ExamCheckUpAudio examAudioPrefab;
        [SerializeField] public ExamCheckUpImage examImagePrefab;
        
        [Header("Check up hint")]
        [SerializeField] public GameObject checkUpHintPanel;
        [SerializeField] public TextMeshProUGUI checkUpHintText;
        [SerializeField] public Button checkUpHintCloseButton;

        private Sequence _activeSequence;
        private Type3Controller _controller;
        private object _lastHintSource;

        public void Init( Type3Controller controller )
        {
            _controller = controller;
            closeButton.onClick.AddListener( () =>
            {
                // Opens a warning via ShowWarningSignal, passing a callback that runs
                // controller.Finish without awaiting it.
                Signals.Get<ShowWarningSignal>().Dispatch( new Warning2Config( TextData.Get( 227 ), () => controller.Finish().Forget(), null ) );
            } );
            
            examCloseButton.onClick.AddListener( HideExam );
            checkUpHintCloseButton.onClick.AddListener( HideCheckUpHint );
        }

        public void Toggle( bool value )
        {
            canvas.SetActive( value );
            // Showing only activates the canvas; buttons and exam content are built by the Show
            // methods.
            if ( value )
            {
                return;
            }

            root.gameObject.SetActive( false );
            for ( int i = root.childCount - 1; i >= 0; i-- )
            {
                Destroy( root.GetChild( i ).gameObject );
            }
            
            examPanel.SetActive( false );
            // Indexes 0 and 1 of examContent are never destroyed here, the same as in HideExam.
            for ( int i = 2; i < examContent.childCount; i++ )
            {
                Destroy( examContent.GetChild( 2 ).gameObject );
            }
        }

        public void ShowHint( string hint, object source, Transform anchor )
        {
            // Kills any running fade-out so its final callback cannot deactivate the panel that is
            // being shown again.
            _activeSequence?.Kill();
            hintPanel.SetActive( true );
            hintText.text = hint;
            hintPanel.GetComponent<Image>().DOColor( new Color( 0f, 0f, 0f, 0.9f ), 0.2f );
            // Remembered so that HideHint from another caller leaves this hint visible.
            _lastHintSource = source;
        }

        public void HideHint( object source )
        {
            // A null source hides whatever hint is shown; any other source hides it only if it was
            // the last one to show it.
            if ( source != null && source != _lastHintSource )
            {
                return;
            }

            _activeSequence?.Kill();
            // Fades to transparent over 0.2 s and only then deactivates the panel. The sequence is
            // kept in _activeSequence so a new ShowHint can cancel it.
            _activeSequence = DOTween.Sequence();
            _activeSequence.Append( hintPanel.GetComponent<Image>().DOColor( new Color( 0f, 0f, 0f, 0f ), 0.2f ) );
            _activeSequence.AppendCallback( () => hintPanel.SetActive( false ) );
            _activeSequence.Play();
        }

        public void ShowButtons( IEnumerable<(string text, Action action)> options, Interactable source )
        {
            HideButtons();
            Signals.Get<ToggleCursorSignal>().Dispatch( true );
            root.gameObject.SetActive( true );
            foreach ( var option in options )
            {
                var i = Instantiate( buttonPrefab, root, false );
                // Each button captures its own option, since foreach gives a fresh variable on
                // each pass. A click first returns source to the available state from the
                // controller's InputProcessor, then runs the action if there is one.
                i.btn.onClick.AddListener( () =>
                {
                    source.SetState( _controller.InputProcessor.CreateAvailableState( source ) );
                    option.action?.Invoke();
                } );
                i.tmp.text = option.text;
            }
        }

        public void HideButtons()
        {
            Signals.Get<ToggleCursorSignal>().Dispatch( false );
            root.gameObject.SetActive( false );
            for ( int i = root.childCount - 1; i >= 0; i-- )
            {
                Destroy( root.GetChild( i ).gameObject );
            }
        }

        public void ShowSelect( string questionText, IEnumerable<(string text, Action action)> options, Interactable source, bool a )
        {
            // Uses this view as the hint source, so HideSelect removes only the question it
            // showed.
            ShowHint( questionText, this, null );
            ShowButtons( options, source );
        }

        public void HideSelect()
        {
            HideHint( this );
            HideButtons();
        }

        internal static IEnumerator EnableCursorNextFrame()
        {
            yield return null;
            Signals.Get<ToggleCursorSignal>().Dispatch( true );
        }

        public void ShowExam( string header, string description, Opt<(string type, UnityEngine.Object value)> mediaOpt )
        {
            // Clears earlier media and turns the cursor off before the panel is rebuilt; the
            // cursor comes back on one frame later through EnableCursorNextFrame.
            HideExam();
            examPanel.SetActive( true );

            examHeaderText.text = header;
            examDescriptionText.gameObject.SetActive( true );
            if ( description.IsNullOrEmpty() )
            {
                examDescriptionText.gameObject.SetActive( false );
            }
            else
            {
                examDescriptionText.text = description;
            }
            
            StartCoroutine( EnableCursorNextFrame() );

            if ( !mediaOpt.IsSome( out var mediaValue ) )
            {
                return;
            }

            var (type, value) = mediaValue;
            // The media kind is chosen by substring of the type string, so "audio/ogg" or
            // "photo.png" both match. The value must then be an AudioClip or Texture2D, or the
            // cast throws. Any other type shows no media.
            if ( type.Contains( "mp3" ) || type.Contains( "ogg" ) || type.Contains( "wav" ) )
            {
                var audio = Instantiate( examAudioPrefab, examContent, false );
                audio.Init( ( AudioClip ) value );
                return;
            }
            if ( type.Contains( "jpg" ) || type.Contains( "jpeg" ) || type.Contains( "png" ) )
            {
                var image = Instantiate( examImagePrefab, examContent, false );
                image.Init( ( Texture2D )value );
                return;
            }
        }

        void HideExam()
        {
            // Used by the close button and at the start of ShowExam.
            Signals.Get<ToggleCursorSignal>().Dispatch( false );
            examPanel.SetActive( false );
            for ( int i = 2; i < examContent.childCount; i++ )
            {
                Destroy( examContent.GetChild( 2 ).gameObject );
            }
        }
        
        IEnumerator HideCheckUpHintAfterDelay(float delay)
        {
            yield return new WaitForSeconds( delay );
            HideCheckUpHint();
        }

        public void ShowCheckUpHint( IEnumerable<string> texts )
        {
            checkUpHintPanel.SetActive( true );
            checkUpHintText.text = string.Join( '\n', texts );
            // The panel stays up for 1.5 s per line, so three texts hide after 4.5 s.
            StartCoroutine( HideCheckUpHintAfterDelay( 1.5f * texts.Count() ) );
        }

        void HideCheckUpHint()
        {
            checkUpHintPanel.SetActive( false );
            checkUpHintText.text = "";
        }
    }
}
