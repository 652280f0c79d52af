/*
 * Holds one running Pulse physiology simulation for a scenario and steps it in fixed 0.02 s
 * increments from the frame loop. New parses the data requests, base actions and scenario data,
 * loads the engine state and builds two sample tables with the same columns. The instance then
 * does nothing until SetReady is called. Each Update turns scaled frame time into engine steps and
 * refills PulseData with just that batch. It also appends the same samples to SnapshotPulseData as
 * a rolling window and runs the actions of scenario events whose time has passed. Columns listed
 * in LockedPulseDataIndices are written as -1000 instead of the engine value, and
 * GetCachedDataFieldValue briefly unlocks a field to read a real value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Abcde.Diagnostic;
using Core.Abcde.Grading;
using Core.Abcde.Models;
using Core.Abcde.Models.ActionModels;
using Core.Abcde.Models.Actions;
using Core.Books.V2;
using Core.Common;
using Core.Physiology.Internal;
using Core.Physiology.Internal.Models.DataRequest;
using Core.Pulse.Wrap;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Pulse.CDM;
using Pulse.Unity;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Exception = System.Exception;

namespace Core.Abcde
{
    public class ScenarioState : IDisposable
    {
        /// <summary>
        /// Holds only the samples from the latest Update that advanced the engine; it is cleared at
        /// the start of each such update.
        /// </summary>
        public PulseData PulseData { get; private init; }
        /// <summary>
        /// Keeps a rolling history of the same samples, trimmed to the newest 440 before each batch
        /// is appended.
        /// </summary>
        public PulseData SnapshotPulseData { get; private init; }
        public IReadOnlyCollection<ActionModel> BaseActions;
        public CaseMode CaseMode;
        public ScenarioData ScenarioData;
        public DiagnosticData DiagnosticData;
        public PulseUnityEngine Engine;
        public DateTime LaunchTime;
        /// <summary>
        /// Indices into the fields list whose samples are replaced by -1000; they are looked up by
        /// field name through VSMViewController.GetDataFieldIndex.
        /// </summary>
        public List<int> LockedPulseDataIndices;
        /// <summary>
        /// Simulated time already fed to the engine, in seconds; after an update it trails
        /// _startTime by less than one 0.02 s step.
        /// </summary>
        public double PulseTime;
        public ScenarioSelectorData Scenario;
        private DateTime _launchTime;
        private GameObject _model;
        /// <summary>
        /// Target simulated time: frame time scaled by simulationSpeed, summed over the updates
        /// since the state became ready.
        /// </summary>
        private double _startTime;
        private bool _ready;
        /// <summary>
        /// Until this runs, Update returns without advancing anything; it also stamps LaunchTime
        /// with the local clock.
        /// </summary>
        public void SetReady()
        {
            _ready = true;
            LaunchTime = DateTime.Now;
        }

        [UsedImplicitly] private readonly DiseaseHistoryWatcher _diseaseHistoryWatcher;

        private ScenarioState(DbRef dbRef, DiagnosticData diagnosticData)
        {
            DiagnosticData = diagnosticData;
            // The watcher receives this instance before the object initializer in New assigns
            // PulseData, Engine, ScenarioData and the rest, so those are still unset at this
            // point.
            _diseaseHistoryWatcher = new DiseaseHistoryWatcher(this, dbRef, DiagnosticData);
        }

        public void Dispose()
        {
            // _model is the instance passed to New; it is released through Addressables only when
            // one was given.
            if (_model != null) Addressables.ReleaseInstance(_model);
        }

        /// <summary>
        /// Each failure is returned as a message string and any thrown exception as the exception
        /// itself; both become the error of the result.
        /// </summary>
        public static Res<ScenarioState> New(
            CaseMode caseMode,
            ScenarioSelectorData scenario,
            DiagnosticData diagnosticData,
            GameObject model,
            string stateDataJson,
            string scenarioDataJson,
            string baseActionsJson,
            string baseDataRequestsJson,
            DbRef dbRef)
        {
            try
            {
                var res1 = DataRequestModel.FromJson(baseDataRequestsJson);
                if (res1.IsErr(out var err1, out var dataRequestModels))
                {
                    return $"Failed to parse base data requests json: {err1}";
                }

                var seDataRequests = new List<SEDataRequest>();
                // Pairs each model with its index so an extraction failure names the request, e.g.
                // index 2 for the third one.
                foreach (var (dataRequestModel, i) in dataRequestModels.Select((d, i) => (d, i)))
                {
                    if (dataRequestModel.ExtractSEDataRequest().IsErr(out var err2, out var seDataRequest))
                    {
                        return $"Failed to extract SE data request at index {i}: {err2}";
                    }

                    seDataRequests.Add(seDataRequest);
                }

                var pulseData = ScriptableObject.CreateInstance<PulseData>();
                pulseData.fields = new StringList();
                // Column 0 holds simulation time; each data request adds one column after it, in
                // request order.
                pulseData.fields.Add("Simulation Time(s)");
                pulseData.timeStampList = new DoubleList();
                pulseData.valuesTable = new List<DoubleList>();
                var snapshotPulseData = ScriptableObject.CreateInstance<PulseData>();
                snapshotPulseData.fields = new StringList();
                snapshotPulseData.fields.Add("Simulation Time(s)");
                snapshotPulseData.timeStampList = new DoubleList();
                snapshotPulseData.valuesTable = new List<DoubleList>();
                foreach (var dataRequest in seDataRequests)
                {
                    // The slash in each request name is replaced by the division slash character;
                    // both tables get identical names, so one index fits both.
                    pulseData.fields.Add(dataRequest.ToString().Replace("/", "∕"));
                    snapshotPulseData.fields.Add(dataRequest.ToString().Replace("/", "∕"));
                }

                // Resolved by name against PulseData's fields, so these ten vital-sign columns
                // start out locked and report -1000 until unlocked.
                var lockedDataIndices = new List<int>()
                {
                    VSMViewController.GetDataFieldIndex(pulseData, "ECG-Lead3ElectricPotential(mV)"),
                    VSMViewController.GetDataFieldIndex(pulseData, "ArterialPressure(mmHg)"),
                    VSMViewController.GetDataFieldIndex(pulseData, "Carina-CarbonDioxide-PartialPressure(mmHg)"),
                    VSMViewController.GetDataFieldIndex(pulseData, "HeartRate(1/min)"),
                    VSMViewController.GetDataFieldIndex(pulseData, "SystolicArterialPressure(mmHg)"),
                    VSMViewController.GetDataFieldIndex(pulseData, "DiastolicArterialPressure(mmHg)"),
                    VSMViewController.GetDataFieldIndex(pulseData, "OxygenSaturation"),
                    VSMViewController.GetDataFieldIndex(pulseData, "EndTidalCarbonDioxidePressure(mmHg)"),
                    VSMViewController.GetDataFieldIndex(pulseData, "RespirationRate(1/min)"),
                    VSMViewController.GetDataFieldIndex(pulseData, "SkinTemperature(degC)"),
                }.ToList();
                
                // One value list per field, time column included, so valuesTable indices match
                // field indices in both tables.
                for (var i = 0; i < pulseData.fields.Count; i++)
                {
                    pulseData.valuesTable.Add(new DoubleList());
                    snapshotPulseData.valuesTable.Add(new DoubleList());
                }

                var engine = new PulseUnityEngine(global::Pulse.eModelType.HumanAdultWholeBody, "./");
                engine.SetLogListener(new PulseLogListener());
                var dataRequestManager = new SEDataRequestManager(seDataRequests);
                // Loads the engine from the serialized JSON state together with the data requests
                // built above; a false result aborts creation.
                if (!engine.SerializeFromString(stateDataJson, dataRequestManager,
                        eSerializationFormat.JSON))
                {
                    return "Unable to load state data";
                }

                List<ActionModel> baseActions;
                try
                {
                    baseActions = JsonConvert.DeserializeObject<List<ActionModel>>(baseActionsJson);
                }
                catch (Exception e)
                {
                    return $"Failed to deserialize base action models: {e}";
                }

                ScenarioData scenarioData;
                try
                {
                    scenarioData = JsonConvert.DeserializeObject<ScenarioData>(scenarioDataJson);
                }
                catch (Exception e)
                {
                    return $"Failed to deserialize scenario data: {e}";
                }

                // Init receives the parsed base actions, so both JSON parts must succeed before it
                // runs; its error aborts creation.
                if (scenarioData.Init(baseActions).IsErr(out var err3))
                {
                    return $"Failed to initialize scenarioData: {err3}";
                }

                // _startTime and PulseTime both start at 0, so the first Update steps only once
                // enough scaled frame time has built up.
                return new ScenarioState(dbRef, diagnosticData)
                {
                    BaseActions = baseActions,
                    ScenarioData = scenarioData,
                    CaseMode = caseMode,
                    Scenario = scenario,
                    _model = model,
                    _startTime = 0,
                    PulseTime = 0,
                    PulseData = pulseData,
                    SnapshotPulseData = snapshotPulseData,
                    Engine = engine,
                    LockedPulseDataIndices = lockedDataIndices
                };
            }
            catch (Exception e)
            {
                // Any exception not caught above, including from engine creation or table setup,
                // becomes the error result.
                return e;
            }
        }

        public void Update(float simulationSpeed)
        {
            if (!_ready) return;
            UpdatePulseEngine(simulationSpeed);
        }

        public void ForceUpdate()
        {
            // Rewinding PulseTime by 0.05 s widens the gap to _startTime by that much, so when
            // ready the update runs at least two steps and refills PulseData, and the steps push
            // PulseTime back up. E.g. a leftover gap of 0.01 plus 0.016 of frame time gives 0.076,
            // so three steps.
            PulseTime -= 0.05;
            Update(1);
        }

        private void UpdatePulseEngine(float simulationSpeed)
        {
            // Both checks stop the update when New has not filled the instance.
            if (PulseData == null) return;
            if (Engine == null) return;
            _startTime += Time.deltaTime * simulationSpeed;
            var toAdvance = _startTime - PulseTime;
            // Below one step nothing is cleared, so PulseData keeps the previous batch until
            // enough time builds up for at least 0.02 s.
            if (toAdvance < 0.02) return;
            if (!PulseData.timeStampList.IsEmpty())
            {
                // Emptied so PulseData ends up holding only this update's samples.
                PulseData.timeStampList.Clear();
                foreach (var l in PulseData.valuesTable) l.Clear();
            }
            if (!SnapshotPulseData.timeStampList.IsEmpty())
            {
                // Trimming happens before appending, so after this update the snapshot can hold
                // 440 samples plus this batch; e.g. 450 samples lose their oldest 10.
                var back = SnapshotPulseData.timeStampList.Count - 440;
                if (back > 0)
                {
                    SnapshotPulseData.timeStampList.list.RemoveRange(0, (int)(back));
                    foreach (var l in SnapshotPulseData.valuesTable) l.list.RemoveRange(0, (int)(back));
                }
            }
            // E.g. _startTime 1.00 and PulseTime 0.95 give 0.05 and two steps, which leave
            // PulseTime at 0.99 and carry 0.01 to the next frame.
            var nUpdates = (int)Math.Floor(toAdvance / 0.02);

            for (var i = 0; i < nUpdates; i++)
            {
                PulseTime += 0.02;
                // When a step fails, PulseTime still moves on but no sample row is added, leaving
                // a time gap in both tables.
                if (Engine.AdvanceTime_s(0.02))
                {
                    PulseData.timeStampList.Add(PulseTime);
                    SnapshotPulseData.timeStampList.Add(PulseTime);
                    var newData = Engine.PullData();

                    for (var dataIndex = 0; dataIndex < newData.Length; dataIndex++)
                    {
                        // Locked columns store -1000 in both tables, and other values are narrowed
                        // to float before storing. newData indices are used directly as column
                        // indices, so the engine output must not be longer than the field list.
                        var dataValue = LockedPulseDataIndices.Contains(dataIndex) ? -1000 : (float)newData[dataIndex];
                        PulseData.valuesTable[dataIndex].Add(dataValue);
                        SnapshotPulseData.valuesTable[dataIndex].Add(dataValue);
                    }
                }
            }

            // Events are checked after the sampling loop, so their actions take effect in the
            // engine from the next step on.
            var eventsCount = ScenarioData.Events.Count;
            for (var i = 0; i < eventsCount; i++)
            {
                var scenarioEvent = ScenarioData.Events[i];
                if (!(scenarioEvent.Time <= PulseTime)) continue;
                // Removing a due event and stepping i and eventsCount back keeps the loop from
                // skipping the event that slides into slot i; each event runs once.
                ScenarioData.Events.RemoveAt(i);
                eventsCount--;
                i--;
                foreach (var action in scenarioEvent.Actions)
                {
                    foreach (var seAction in action.ToSeAction())
                    {
                        // A rejected action is only logged; its event is already removed, so it is
                        // not retried.
                        if (!Engine.ProcessAction(seAction))
                        {
                            Debug.LogError($"[PulsePhysiologyEngine] Could not process action within event: {seAction.GetType()}");
                        }
                    }
                }
            }
        }

        public void UnlockVsmDataFieldSilent(string dataFieldName)
        {
            // Only the index list changes; samples already stored keep their values until the next
            // update.
            var dataFieldIndex = VSMViewController.GetDataFieldIndex(PulseData, dataFieldName);
            LockedPulseDataIndices.Remove(dataFieldIndex);
        }
        
        public void LockVsmDataFieldSilent(string dataFieldName)
        {
            var dataFieldIndex = VSMViewController.GetDataFieldIndex(PulseData, dataFieldName);
            // Add does not check for an existing entry, and Remove takes out one occurrence, so a
            // field locked twice stays locked after one unlock.
            LockedPulseDataIndices.Add(dataFieldIndex);
        }

        public bool IsVsmDataFieldLocked(string dataFieldName)
        {
            var dataFieldIndex = VSMViewController.GetDataFieldIndex(PulseData, dataFieldName);
            return LockedPulseDataIndices.Contains(dataFieldIndex);
        }

        public string FormatTags(string text)
        {
            // Each tag is replaced at every occurrence with the latest value of its field,
            // formatted by GetCachedDataFieldValue; without a tag the text is returned unchanged.
            if (text.Contains("<pulse translate=\"no\">"))
            {
                text = ReplaceTag(text, "<pulse translate=\"no\">", "HeartRate(1/min)");
            }
            if (text.Contains("<breath translate=\"no\">"))
            {
                text = ReplaceTag(text, "<breath translate=\"no\">", "RespirationRate(1/min)");
            }
            return text;
        }

        private string ReplaceTag(string raw, string tagName, string fieldName)
        {
            var replacement = GetCachedDataFieldValue(fieldName);
            return raw.Replace(tagName, replacement);
        }

        public string GetCachedDataFieldValue(string fieldName)
        {
            var shouldUpdate = false;
            try
            {
                // A locked field would only show -1000, so it is unlocked and the engine forced
                // forward to get a real sample, then locked again.
                shouldUpdate = IsVsmDataFieldLocked(fieldName);
                if (shouldUpdate)
                {
                    UnlockVsmDataFieldSilent(fieldName);
                    ForceUpdate();
                }
                var index = VSMViewController.GetDataFieldIndex(PulseData, fieldName);
                // Reads the newest value of the latest batch; an empty batch makes Last throw,
                // which ends in N/A.
                var last = PulseData.valuesTable[index].list.Last();
                // F0 rounds to a whole number, e.g. 71.6 becomes "72".
                var s = last.ToString("F0");
                if (shouldUpdate)
                {
                    LockVsmDataFieldSilent(fieldName);
                }

                return s;
            }
            catch (Exception e)
            {
                // Restores the lock if the failure came after unlocking, so a failed read does not
                // leave the field unlocked.
                if (shouldUpdate && !IsVsmDataFieldLocked(fieldName)) LockVsmDataFieldSilent(fieldName);
                UnityEngine.Debug.LogError($"Failed to get data field value: {e}");
            }
            return "N/A";
        }
    }
}
