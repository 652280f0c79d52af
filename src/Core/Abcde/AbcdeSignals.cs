/*
 * Declares the typed signals that the Abcde code dispatches and listens to, each nested in the
 * partial AbcdeSignals class and built on Supyrb.Signal, whose generic arguments set the payload
 * passed to Dispatch. They cover audio playback and hints, patient pose, dialog, eyes, mouth and
 * children, hint correctness, simulation speed, patient actions, group button state, and disease
 * history edits. Most are empty subclasses whose only content is the payload type. A few add
 * Dispatch overloads that accept an extra string and drop it. Two carry payload classes: one turns
 * eye narrowing choices into per-eye values, the other bundles the fields of a physical exam
 * change.
 */
using System;
using System.Collections.Generic;
using Core.Blackout;
using Core.Books.V2;
using Core.Common;
using Core.Abcde.Diagnostic;
using Core.Abcde.Grading;
using Core.Abcde.Models.ActionModels;
using UnityEngine;
using OneOf;
using OneOf.Types;

namespace Core.Abcde
{
    public partial class AbcdeSignals
    {
        /////////////////////////////////////////////////////////////
        ///                Abcde Audio Manager Signals             //
        /////////////////////////////////////////////////////////////

        public class AudioManagerPlayDialogSignal : Supyrb.Signal<List<Phrase>, Action>
        {
        }

        /// <summary>
        /// The string payload is the only data listeners receive; this and the next signal share
        /// the same shape, so they differ only by type.
        /// </summary>
        public class AudioManagerPlayHintSkipBriefingSignal: Supyrb.Signal<string>
        {

        }
        public class AudioManagerPlayHintSignal : Supyrb.Signal<string>
        {

        }


        /// <summary>
        /// Carries a Unity AudioClip reference, so listeners get the clip object itself rather than
        /// a name to look up.
        /// </summary>
        public class AudioManagerPlayClipSignal : Supyrb.Signal<AudioClip>
        {
        }

        /// <summary>
        /// Carries no payload, so listeners cannot tell which clip or caller asked for the stop.
        /// </summary>
        public class AudioManagerStopClipSignal : Supyrb.Signal
        {
            /// <summary>
            /// Accepts a tag but discards it and calls the parameterless Dispatch, so the tag never
            /// reaches listeners.
            /// </summary>
            public void Dispatch(string tag) => Dispatch();
        }

        /////////////////////////////////////////////////////////////
        ///                !The End Of Abcde Audio Manager Signals !//
        /////////////////////////////////////////////////////////////


        /////////////////////////////////////////////////////////////
        ///                Patient Signals             //
        /////////////////////////////////////////////////////////////


        /// <summary>
        ///
        /// Set the patient pose
        ///
        /// </summary>
        public class SetPatientPoseSignal : Supyrb.Signal<string>
        {
            /// <summary>
            /// Only forwards to the base constructor and behaves like the implicit default one.
            /// </summary>
            public SetPatientPoseSignal() : base() { }
        }


        /// <summary>
        ///
        /// set Patient Post To Default
        ///
        /// </summary>
        public class SetPatientPostToDefaultSignal : Supyrb.Signal
        {
            public SetPatientPostToDefaultSignal() : base() { }
            /// <summary>
            /// The sender string is dropped; listeners see a plain dispatch with no argument.
            /// </summary>
            public void Dispatch(string sender) => Dispatch();
        }

        /// <summary>
        ///
        /// toggle Dialog
        ///
        /// </summary>
        public class ToggleDialogSignal : Supyrb.Signal<bool>
        {
            /// <summary>
            /// The bool is passed through unchanged; what true or false means is left to the
            /// listeners.
            /// </summary>
            public ToggleDialogSignal() : base() { }
        }

        /////////////////////////////////////////////////////////////
        ///                !The End Of Patient Signals !//
        /////////////////////////////////////////////////////////////

        /////////////////////////////////////////////////////////////
        ///                Assessment Signals             //
        /////////////////////////////////////////////////////////////


        /// <summary>
        ///
        /// Indicate that a given intervention has been correctly performed
        ///
        /// </summary>
        public class HintCorrectSignal : Supyrb.Signal<ICorrectableAction>
        {
        }

        /////////////////////////////////////////////////////////////
        ///                !The End Of Assessment Signals !//
        /////////////////////////////////////////////////////////////

        /////////////////////////////////////////////////////////////
        ///                Patient monitor Signal             //
        /////////////////////////////////////////////////////////////

        /// <summary>
        /// Sets eye state on patient.
        /// </summary>
        public partial class SetPatientEyeNarrowSignal : Supyrb.Signal<AbcdeSignals.SetPatientEyeNarrowSignal.Config>
        {
            public partial class Config
            {
                /// <summary>
                /// Set once in the constructor and never changed, so each Config is fixed after
                /// creation.
                /// </summary>
                private readonly OneOf<Yes, No> _freeze;
                private readonly OneOf<Left, Right, Both> _eye;
                private readonly OneOf<Yes, No> _narrow;

                /// <summary>
                /// Arguments map by position, not by name: fastToggle goes to _freeze, rightOrLeft
                /// to _eye, toggle to _narrow.
                /// </summary>
                public Config(OneOf<Yes, No> fastToggle, OneOf<Left, Right, Both> rightOrLeft, OneOf<Yes, No> toggle)
                {
                    _freeze = fastToggle;
                    _eye = rightOrLeft;
                    _narrow = toggle;
                }

                /// <summary>
                /// Yes maps to true and No to false; no other case exists in the OneOf.
                /// </summary>
                public bool Freeze()
                {
                    return _freeze.Match(
                        yes => true,
                        no => false
                    );
                }

                /// <summary>
                /// The eye choice gives 100 or 0 and the narrow choice multiplies it by 1 or 0, so
                /// the result is only ever 0 or 100. Example: Left with Yes gives 100 * 1 = 100;
                /// Right with Yes gives 0 * 1 = 0; Both with No gives 100 * 0 = 0.
                /// </summary>
                public float LeftEyeValue()
                {
                    var index = _eye.Match(
                        left => 100f,
                        right => 0f,
                        both => 100f
                    ) * _narrow.Match(
                        yes => 1,
                        no => 0
                    );

                    return index;
                }

                /// <summary>
                /// Mirror of LeftEyeValue with Left and Right swapped. Example: Right with Yes
                /// gives 100; Left with Yes gives 0; Both with Yes gives 100 for both eyes.
                /// </summary>
                public float RightEyeValue()
                {
                    var index = _eye.Match(
                        left => 0f,
                        right => 100f,
                        both => 100f
                    ) * _narrow.Match(
                        yes => 1,
                        no => 0
                    );

                    return index;
                }
            }
        }

        /////////////////////////////////////////////////////////////
        ///                !The End OF Patient monitor Signal !//
        /////////////////////////////////////////////////////////////



        /// <summary>
        /// Sets Simulation Speed
        /// </summary>
        public class SetSimulationSpeedSignal : Supyrb.Signal<float>
        {
        }

        /// <summary>
        /// Passed straight to the patient model reactor.
        /// </summary>
        public class PatientActionReactor
            : Supyrb.Signal<ActionModel, IBlackout>
        {
        }

        /// <summary>
        /// Sets toggle for children of patients
        /// </summary>
        public class SetPatientChildToggleSignal : Supyrb.Signal<string, IBlackout>
        {

        }

        /// <summary>
        /// Toggles the patient mouth openness
        /// </summary>
        public class ToggleMouthSignal : Supyrb.Signal<bool>
        {

        }

        /// <summary>
        /// Toggles the patient's eye blinking.
        /// </summary>
        public class ToggleEyeBlinkingSignal : Supyrb.Signal<bool>
        {

        }


        /// <summary>
        /// The overload drops sender and dispatches only actionId, so listeners never see who
        /// started the action.
        /// </summary>
        public class ActionStartedSignal : Supyrb.Signal<string> { public void Dispatch(string actionId, string sender) => Dispatch(actionId); }


        /*
         * This signal allows you to control interactable state of our main group buttons
         * true: set interactable state for full functionality
         * false: set interactable state to unavailable
        */
        public class SetGroupButtonsInteractableSignal : Supyrb.Signal<bool>
        {

        }

        /// <summary>
        /// Calls disease history add action
        /// </summary>
        public class DiseaseHistoryAddSingleActionSignal : Supyrb.Signal<string, string>
        {
        }

        /// <summary>
        /// The inline comments name the two payload slots: a child type id string and a CheckUpRef.
        /// </summary>
        public class DiseaseHistoryModifyResearchSignal : Supyrb.Signal<string/*childTypeId*/, CheckUpRef/*ref*/>
        {
        }

        /// <summary>
        /// Uses a single Payload object instead of five generic arguments, so listeners read named
        /// fields.
        /// </summary>
        public class DiseaseHistoryModifyPhysicalExamPointSignal : Supyrb.Signal<DiseaseHistoryModifyPhysicalExamPointSignal.Payload>
        {
            /// <summary>
            /// All fields are readonly and assigned only in the constructor, so a payload cannot be
            /// altered after dispatch.
            /// </summary>
            public class Payload
            {
                public readonly string ExamId;
                public readonly CheckUpRef CheckUp;
                public readonly bool Selected;
                /// <summary>
                /// Carried exactly as passed in; the constructor does no checks on it or on the
                /// other fields.
                /// </summary>
                public readonly Opt<DhType> DhTypeOpt;
                public readonly ScenarioState ScenarioState;

                public Payload(string examId, CheckUpRef checkUp, bool selected, Opt<DhType> dhTypeOpt, ScenarioState scenarioState)
                {
                    ExamId = examId;
                    CheckUp = checkUp;
                    Selected = selected;
                    DhTypeOpt = dhTypeOpt;
                    ScenarioState = scenarioState;
                }
            }
        }
    }
}
