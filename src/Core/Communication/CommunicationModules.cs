/*
 * Builds and holds the state for one communication session. CommunicationRuntimeData carries the
 * scenario payload, a check-table tracker, and database and service references.
 * CommunicationModules combines scene objects from its Payload with injected services, then
 * constructs the patient, assistant, announcer, progress tracker and dialog parts, passing each
 * one the whole aggregate. Two providers hold the current instances as Opt values. The runtime
 * data provider must be Set before the modules are created, because the modules constructor
 * unwraps its Data. Clearing the modules provider cancels all six dialogs before dropping the
 * reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Blackout;
using Core.Books.V2;
using Core.Books.V2.Source;
using Core.Common;
using Core.CorrectnessIndicator;
using Core.UI;
using Core.UI.MessageHint;
using Core.Communication.UI;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Core.PlayerManager;
using Core.SpeechKit;

namespace Core.Communication {

    [UsedImplicitly]
    public sealed class CommunicationModules {
        /// <summary>
        /// Bundles scene objects and controllers that are not resolved from the container, so
        /// callers hand them to Factory.Create in one argument.
        /// </summary>
        public class Payload {
            public readonly CommunicationController CommunicationController;
            public readonly CommunicationView CommunicationView;
            public readonly MessageHintController MessageHintController;
            public readonly ScrollHintController ScrollHintController;
            public readonly GameObject ModelGameObject;
            public readonly GameObject PatientGameObject;
            public readonly GameObject AssistantGameObject;

            public Payload(
                CommunicationController communicationController,
                CommunicationView communicationView,
                MessageHintController messageHintController,
                ScrollHintController scrollHintController,
                GameObject modelGameObject,
                GameObject patientGameObject,
                GameObject assistantGameObject) {
            
                CommunicationController = communicationController;
                CommunicationView = communicationView;
                MessageHintController = messageHintController;
                ModelGameObject = modelGameObject;
                PatientGameObject = patientGameObject;
                AssistantGameObject = assistantGameObject;
                ScrollHintController = scrollHintController;
            }
        }

        /// <summary>
        /// Zenject factory: Create(payload) supplies the payload and resolves the remaining
        /// constructor arguments from the container.
        /// </summary>
        [UsedImplicitly]
        public class Factory : PlaceholderFactory<Payload, CommunicationModules> { }

        // Stuff
        public readonly CommunicationRuntimeData Data;
        public readonly ICorrectnessIndicator CorrectnessIndicator;
        public readonly Speaker Speaker;
        public readonly IBlackout Blackout;
        public readonly IPlayerManager PlayerManager;
        

        public readonly CommunicationController CommunicationController;
        public readonly MessageHintController MessageHintController;
        public readonly CommunicationView CommunicationView;
        
        public readonly CommunicationDiseaseHistoryPanelViewController DiseaseHistory;
        
        public readonly ScrollHintController ScrollHintController;
        
        // Modules
        public readonly AssistantController AssistantController;
        public readonly PatientController PatientController;
        public readonly Announcer Announcer;
        public readonly ProgressTracker ProgressTracker;
        
        // dialog generation (UI-139)
        public readonly DialogSide DialogBeginning;
        public readonly DialogComplaints DialogComplaints;
        public readonly DialogAnamnesis DialogLifeAnamnesis;
        public readonly DialogAnamnesis DialogDiseaseAnamnesis;
        public readonly DialogConversation DialogConversation;
        public readonly DialogSide DialogEnding;

        public CommunicationModules(
            Payload payload,
            ICorrectnessIndicator correctnessIndicator,
            CommunicationRuntimeDataProvider dataProvider,
            Speaker speaker,
            IBlackout blackout, 
            IPlayerManager playerManager) {
            // Requires CommunicationRuntimeDataProvider.Set to have been called first; otherwise
            // there is no runtime data to unwrap.
            Data = dataProvider.Data.Unwrap();
            CommunicationController = payload.CommunicationController;
            DiseaseHistory = payload.CommunicationView.diseaseHistory;
            CorrectnessIndicator = correctnessIndicator;
            Speaker = speaker;
            Blackout = blackout;
            PlayerManager = playerManager;
            MessageHintController = payload.MessageHintController;
            CommunicationView = payload.CommunicationView;
            ScrollHintController = payload.ScrollHintController;
            
            // All shared fields are assigned above before any module is built, because each module
            // receives this and may read those fields in its own constructor; fields assigned
            // later are still unset at that point.
            PatientController = new PatientController(payload.PatientGameObject.transform, payload.ModelGameObject.transform, this);

            // The assistant is optional: without an assistant object in the payload,
            // AssistantController stays null, so code using it must check for null.
            if (payload.AssistantGameObject != null) {
                AssistantController = new AssistantController(payload.AssistantGameObject.transform, this);
            }
            
            Announcer = new Announcer(this);
            ProgressTracker = new ProgressTracker(this);
            
            // The same DialogSide class serves as both opening and ending, chosen by the boolean
            // (true here, false for DialogEnding).
            DialogBeginning = new DialogSide(this, true);
            DialogComplaints = new DialogComplaints(this);
            DialogConversation = new DialogConversation(this);
            // Life and disease anamnesis share one class and differ only by the constructor
            // arguments passed here.
            DialogLifeAnamnesis = new DialogAnamnesis(this, "945", 176, "SelectAnamLife");
            DialogDiseaseAnamnesis = new DialogAnamnesis(this, "946", 177, "SelectAnamDisease");
            DialogEnding = new DialogSide(this, false);
        }
    }
    
    /**
     * Provides Communication modules as extra depedency scope above current one,
     * in order to avoid binding those modules to event game lifetime, while
     * those modules still need dialogs data.
     */
    public sealed class CommunicationModulesProvider : System.IDisposable {
        
        [Inject] private CommunicationModules.Factory _factory;
        
        /// <summary>
        /// Stays None until Set is called and returns to None after Clear.
        /// </summary>
        public Opt<CommunicationModules> CommunicationModules { get; private set; } = Opt<CommunicationModules>.None();

        /// <summary>
        /// Each call builds a fresh module graph through the factory. A graph already held is
        /// replaced without the dialog cancellation Clear performs, so call Clear first if its
        /// dialogs may still be running.
        /// </summary>
        public void Set(CommunicationModules.Payload payload) {
            CommunicationModules = _factory.Create(payload);
        }

        public void Clear() {
            // Cancels every dialog, so none keeps running after the graph is dropped; skipped when
            // nothing is held.
            if (CommunicationModules.IsSome(out var modules)) {
                modules.DialogBeginning.Cancel();
                modules.DialogComplaints.Cancel();
                modules.DialogConversation.Cancel();
                modules.DialogDiseaseAnamnesis.Cancel();
                modules.DialogLifeAnamnesis.Cancel();
                modules.DialogEnding.Cancel();
            }
            // Reset happens unconditionally, so calling Clear twice is harmless.
            CommunicationModules = Opt<CommunicationModules>.None();
        }

        public void Dispose() {
            Clear();
        }
    }
    
    [UsedImplicitly]
    public sealed class CommunicationRuntimeData {
        
        /// <summary>
        /// Holds DateTime's default value until SetStartTime is called.
        /// </summary>
        public DateTime StartTime { get; private set; }
        
        // Basics
        public readonly ScenarioSelectorData ScenarioSelectorData;
        public readonly CaseMode CaseMode;
        public readonly ScenarioRuntimeData ScenarioRuntimeData;

        // DB
        public readonly CheckTableTracker CheckTableTracker;

        // Repositories
        public readonly DbRef DbRef;
        
        // Services
        public readonly Core.PF.PlayfabService Playfab;

        public CommunicationRuntimeData(Payload payload, DbRef dbRef, Core.PF.PlayfabService playfab) {
            DbRef = dbRef;
            Playfab = playfab;
            
            ScenarioSelectorData = payload.ScenarioSelectorData;
            CaseMode = payload.CaseMode;
            ScenarioRuntimeData = payload.ScenarioRuntimeData;
            
            // First throws InvalidOperationException when no loaded check table has the payload's
            // CheckTableId, so construction fails for an unknown id.
            CheckTableTracker = new CheckTableTracker(
                DbRef.SourceLoader.CheckTables.First(c => c.Id == payload.CheckTableId)
            );
                                  
        }

        public string FormatCaseVariables(string input) {
            // The user name is null when Playfab has no AuthData, which later makes the doctor
            // name fall back to the database name.
            return FormatCaseVariables(input, Playfab.AuthData?.UserName, DbRef, ScenarioRuntimeData);
        }
        
        public static string FormatCaseVariables(
            string input, 
            string userName,
            DbRef dbRef,
            ScenarioRuntimeData runtimeData
        ) {
            // Input failing IsCorrect is returned untouched, before any preference or runtime data
            // is read.
            if (!input.IsCorrect())
                return input;
            
            // The account name is used only when the USE_NAME_IN_DIALOG preference equals 1; any
            // other value, including the default 0, leaves doctorName null here.
            var doctorName = PlayerPrefs.GetInt("USE_NAME_IN_DIALOG", 0) == 1 ? userName : null;
            
            // Without a patient, nothing is replaced, including the doctor name tag, and the text
            // is returned with its placeholders intact.
            if (runtimeData?.Patient == null)
            {
                return input;
            }
            // Falls back to a name from the database, chosen by the DOCTOR_GENDER preference (0 if
            // unset).
            doctorName = !doctorName.IsCorrect()
                ? dbRef.GetDoctorName(PlayerPrefs.GetInt("DOCTOR_GENDER"))
                : doctorName;

            
            // Maps each placeholder tag to its value. Vitals is dereferenced without a null check,
            // so a patient with no Vitals throws here.
            var variableReplaceMap = new Dictionary<string, string>
                {
                    { "<age translate=\"no\">", runtimeData.Patient.Age.ToString() },
                    { "<patientName translate=\"no\">", runtimeData.Patient.FullName },
                    { "<pulse translate=\"no\">", runtimeData.Vitals.Pulse },
                    { "<breath translate=\"no\">", runtimeData.Vitals.Breath },
                    { "<bp translate=\"no\">", runtimeData.Vitals.Pressure },
                    { "<saturation translate=\"no\">", runtimeData.Vitals.Saturation },
                    { "<temperature translate=\"no\">", runtimeData.Vitals.Temperature },
                    { "<doctorName translate=\"no\">", doctorName }
                };
            // Where is lazy and its lambda captures input, so each key is tested against the
            // already updated string. Replace swaps every occurrence; for example, with Age 42,
            // "Age <age translate=\"no\">" becomes "Age 42". A null value removes the tag.
            foreach (var kv in variableReplaceMap.Where(kv => input.Contains(kv.Key))) {
                input = input.Replace(kv.Key, kv.Value);
            }

            return input;
        }

        /// <summary>
        /// Strips only the five vital sign tags and "#" age period markers; age, patient name and
        /// doctor name tags are left in place.
        /// </summary>
        public string RemoveVitalSignVariables(string val) {
            // Removing vital signs variables
            var variablesToClear = new List<string> {
                "<pulse translate=\"no\">", "<breath translate=\"no\">", "<bp translate=\"no\">", "<saturation translate=\"no\">", "<temperature translate=\"no\">"
            };

            foreach (var variable in variablesToClear) {
                // Contains is checked first so Replace runs only when the tag is present; the
                // result is the same either way.
                if (val.Contains(variable)) {
                    val = val.Replace(variable, "");
                }
            }

            // Longest names go first so one name that prefixes another cannot break it. With names
            // "A" and "AB", removing "#A" first would turn "#AB" into "B", while removing "#AB"
            // first removes it fully.
            foreach (var item in DbRef.SourceLoader.AgePeriodList.OrderByDescending(x => x.Name.Length)) {
                val = val.Replace("#" + item.Name, "");
            }
            
            return val;
        }

        public void SetStartTime() {
            // Uses local wall-clock time, not UTC.
            StartTime = DateTime.Now;
        }

        [UsedImplicitly]
        public class Factory : PlaceholderFactory<Payload, CommunicationRuntimeData> { }
        
        /// <summary>
        /// Scenario data handed to Factory.Create. CheckTableId must match a check table loaded by
        /// DbRef.SourceLoader.
        /// </summary>
        public class Payload {
            public readonly ScenarioSelectorData ScenarioSelectorData;
            public readonly CaseMode CaseMode;
            public readonly ScenarioRuntimeData ScenarioRuntimeData;
            public readonly int CheckTableId;

            public Payload(
                ScenarioSelectorData scenarioSelectorData,
                CaseMode caseMode,
                ScenarioRuntimeData scenarioRuntimeData,
                int checkTableId
            ) {
                ScenarioSelectorData = scenarioSelectorData;
                CaseMode = caseMode;
                ScenarioRuntimeData = scenarioRuntimeData;
                CheckTableId = checkTableId;
            }
        }
    }
    
    public sealed class CommunicationRuntimeDataProvider : System.IDisposable {
        [Inject] private readonly CommunicationRuntimeData.Factory _factory;
        
        public Opt<CommunicationRuntimeData> Data { get; private set; } = Opt<CommunicationRuntimeData>.None();

        /// <summary>
        /// Replaces any runtime data already held. Modules built earlier keep the instance they
        /// unwrapped at construction.
        /// </summary>
        public void Set(CommunicationRuntimeData.Payload payload) {
            Data = _factory.Create(payload);
        }

        public void Clear() {
            // Only drops this reference; a CommunicationModules instance created from the old data
            // still holds it until its own provider is cleared.
            Data = Opt<CommunicationRuntimeData>.None();
        }

        public void Dispose() {
            Clear();
        }
    }
}
