/*
 * Fills one shared set of typed lists from either the server or a local cache and keeps track of
 * which source succeeded. DbSourceLoader waits until the S3 config reports a source and a current
 * language is set, and for a server load also until API access is ready. It then asks the
 * repository to load into the shared DbSourceLoaderData. A failed server load falls back to the
 * cache. A cache result subscribes to the connection signal so that a later connection can retry
 * the server. DbSourceLoaderData maps each object-set id to a function that deserializes JSON into
 * the matching list, or for "Interface" into the text table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Common;
using Core.PF.TitleData;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;

namespace Core.Books.V2.Source
{
  /// <summary>
  /// Initialization starts from the constructor, so the instance begins loading as soon as it is
  /// built; Reinitialize restarts the same sequence and cancels any run still in flight.
  /// </summary>
  [UsedImplicitly]
  public class DbSourceLoader : IDbSourceLoader, IDisposable
  {
    private readonly IS3ConfigProvider _s3ConfigProvider;
    private readonly IApiAccessProvider _apiAccessProvider;
    private readonly Language _language;
    private readonly IDbSourceLoaderRepository _dbSourceLoaderRepository;
    /// <summary>
    /// Obtained only after a load ends on the cache, so it stays null when the server load
    /// succeeds; Dispose relies on the null-conditional call for that case.
    /// </summary>
    private Signals.ConnectionSignal _connectionSignal;
    /// <summary>
    /// Separate token sources let a restart of initialization and a reconnection reload be
    /// cancelled independently of each other.
    /// </summary>
    private CancellationTokenSource _initCts;
    private CancellationTokenSource _reloadCts;

    /// <summary>
    /// Created once and never replaced, so every load refills the same list instances in place and
    /// holders of this object see the new contents.
    /// </summary>
    public DbSourceLoaderData Data { get; } = new();
    /// <summary>
    /// Undefined until a load succeeds; it stays Undefined when both the server and the cache fail.
    /// </summary>
    public LoadSource Source { get; private set; }

    /// <summary>
    /// Raised after every successful repository load, including a cache fallback and a later server
    /// reload, so subscribers may see it more than once.
    /// </summary>
    public event Action OnUpdate;

    public DbSourceLoader(
      IApiAccessProvider apiAccessProvider,
      IS3ConfigProvider s3ConfigProvider,
      Language language,
      IDbSourceLoaderRepository dbSourceLoaderRepository)
    {
      _apiAccessProvider = apiAccessProvider;
      _s3ConfigProvider = s3ConfigProvider;
      _language = language;
      _dbSourceLoaderRepository = dbSourceLoaderRepository;
      // Fire-and-forget: the constructor returns before any data is loaded, and callers should
      // check Source or wait for OnUpdate.
      Reinitialize().Forget();
    }

    public async UniTask Reinitialize()
    {
      // Source is reset before the old run is cancelled, so readers see Undefined until the new
      // run finishes.
      Source = LoadSource.Undefined;
      _initCts?.Cancel();
      _initCts = new CancellationTokenSource();
      await Initialize(_initCts.Token);
    }

    private async UniTask Initialize(CancellationToken cancellationToken)
    {
      // The waits run in order. Cancelling the token ends whichever wait is pending with a
      // cancellation exception, so a superseded run stops here and never touches Source.
      await UniTask.WaitWhile(s3ConfigNotReady, cancellationToken: cancellationToken);
      await UniTask.WaitWhile(languageNotReady, cancellationToken: cancellationToken);
      // The source is read once, after the config is ready; later changes to the config do not
      // affect this run.
      var loadSource = _s3ConfigProvider.Source;

      // API access matters only for server loads, so a cache load skips this wait.
      if (loadSource == LoadSource.Server)
        await UniTask.WaitWhile(apiAccessNotReady, cancellationToken: cancellationToken);

      var loadRes = await LoadDatabase(loadSource, cancellationToken);
      // On failure a cache load gives up at once. A server load retries once from the cache, for
      // example Server fails, cache succeeds, and Source becomes Cache.
      if (loadRes.IsErr(out var e))
      {
        if (loadSource == LoadSource.Cache)
        {
          Debug.LogError($"[DbSourceLoader] Not stand-alone: one or more files could not be loaded ({e})");
          // Source remains Undefined here and no connection listener is added, so nothing retries
          // automatically.
          Supyrb.Signals.Get<Signals.NotAutonomousSignal>().Dispatch();
          return;
        }

        if (loadSource == LoadSource.Server)
        {
          loadSource = LoadSource.Cache;
          var cacheRes = await LoadDatabase(loadSource, cancellationToken);
          if (cacheRes.IsErr(out var cacheErr))
          {
            Debug.LogError($"[DbSourceLoader] Not stand-alone: one or more files could not be loaded ({cacheErr})");
            Supyrb.Signals.Get<Signals.NotAutonomousSignal>().Dispatch();
            return;
          }
        }
      }

      // Reached only after some load succeeded; loadSource holds the source that actually worked.
      Source = loadSource;
      Debug.Log($"[DbSourceLoader] Loaded from {Source}");

      if (Source is LoadSource.Cache)
      {
        // try to reload from remote if connected
        Supyrb.Signals.Get(out _connectionSignal);
        // A cache result is treated as provisional; the listener stays registered until a server
        // reload succeeds.
        _connectionSignal.AddListener(OnConnection);
      }
    }

    /// <summary>
    /// A disconnect is ignored. Each connect cancels any reload still waiting and starts a fresh
    /// one, so repeated connection events leave at most one pending attempt.
    /// </summary>
    private void OnConnection(bool connected)
    {
      if (!connected) return;
      _reloadCts?.Cancel();
      _reloadCts = new CancellationTokenSource();
      TryUpdateDatabaseOnConnection(_reloadCts.Token).Forget();
    }

    private async UniTaskVoid TryUpdateDatabaseOnConnection(CancellationToken cancellationToken)
    {
      // Waits until the config reports the server as its source; if it never does, the task ends
      // only through cancellation.
      await UniTask.WaitUntil(() => _s3ConfigProvider.Source == LoadSource.Server, cancellationToken: cancellationToken);
      // Loads into the same Data as the cache did; OnUpdate fires again on success.
      var res = await LoadDatabase(LoadSource.Server, cancellationToken);
      if (res.IsErr(out var e))
      {
        Debug.LogError($"[DbSourceLoader] Failed to update: {e}");
        // The listener is kept on failure, so the next connection event triggers another attempt.
        Supyrb.Signals.Get<Signals.ExceptionInNetworkModulesSignal>().Dispatch("DbSourceLoader", e);
        return;
      }

      Source = LoadSource.Server;
      Debug.Log($"[DbSourceLoader] Reloaded from {Source}");
      // Removing the listener after success stops later connections from reloading data that
      // already came from the server.
      _connectionSignal.RemoveListener(OnConnection);
    }

    /// <summary>
    /// Cancels a pending initialization and detaches the connection listener if one was added.
    /// </summary>
    public void Dispose()
    {
      _initCts?.Cancel();
      _initCts?.Dispose();
      _connectionSignal?.RemoveListener(OnConnection);
    }

    /// <summary>
    /// Delegates the actual fetch to the repository and raises OnUpdate only when it reports
    /// success; the repository's error is passed back unchanged.
    /// </summary>
    private async UniTask<Res> LoadDatabase(LoadSource loadSource, CancellationToken cancellationToken)
    {
      var loadRes = await _dbSourceLoaderRepository.Load(loadSource, Data, cancellationToken);
      if (loadRes.IsErr(out var err))
        return err;

      OnUpdate?.Invoke();
      return Res.Ok();
    }

    /// <summary>
    /// Polling predicates for the waits in Initialize; each returns true while its dependency is
    /// still missing.
    /// </summary>
    private bool s3ConfigNotReady() => _s3ConfigProvider.Source == LoadSource.Undefined;
    private bool languageNotReady() => _language.CurrentLanguage == null;
    private bool apiAccessNotReady() => !_apiAccessProvider.Ready;
  }

  /// <summary>
  /// Holds one list per object set, exposed as read-only properties whose contents are replaced on
  /// each load.
  /// </summary>
  public sealed class DbSourceLoaderData
  {
    public List<Cu> CuList { get; } = new List<Cu>();
    public List<Cp> AdultCpList { get; } = new List<Cp>();
    public List<Cp> ChildCpList { get; } = new List<Cp>();
    public List<CuState> CuStateList { get; } = new List<CuState>();
    public List<Cpg> CpgList { get; } = new List<Cpg>();
    public List<ScenarioFilter> SkillList { get; } = new List<ScenarioFilter>();
    public List<ScenarioFilter> SpecializationList { get; } = new List<ScenarioFilter>();
    public List<ScenarioFilter> CompetenceList { get; } = new List<ScenarioFilter>();
    public List<PatientRaw> PatientList { get; } = new List<PatientRaw>();
    public List<Gender> GenderList { get; } = new List<Gender>();
    public List<Race> RaceList { get; } = new List<Race>();
    public List<AgePeriodRaw> AgePeriodList { get; } = new List<AgePeriodRaw>();
    public List<Location> LocationList { get; } = new List<Location>();
    public List<ScenarioType> ScenarioTypeList { get; } = new List<ScenarioType>();
    public List<Icd10Raw> Icd10List { get; } = new List<Icd10Raw>();
    public List<DiagnosisDescriptionRaw> DiagnosisDescriptionList { get; } = new List<DiagnosisDescriptionRaw>();
    public List<SyndromeRaw> SyndromeList { get; } = new List<SyndromeRaw>();
    public List<Crb65ScoreRaw> Crb65ScoreList { get; } = new List<Crb65ScoreRaw>();
    public List<PlaceTreatmentRaw> PlaceTreatmentList { get; } = new List<PlaceTreatmentRaw>();
    public List<TalvetecRaw> TalvetecList { get; } = new List<TalvetecRaw>();
    public List<PlaceTreatmentTalvetecRaw> PlaceTreatmentTalvetecList { get; } = new List<PlaceTreatmentTalvetecRaw>();
    public List<AtccsRaw> AtccsList { get; } = new List<AtccsRaw>();
    public List<DosageRaw> DosageList { get; } = new List<DosageRaw>();
    public List<ReleaseFormRaw> ReleaseFormList { get; } = new List<ReleaseFormRaw>();
    public List<TakingMethodRaw> TakingMethodList { get; } = new List<TakingMethodRaw>();
    public List<TreatmentRaw> RecommendationList { get; } = new List<TreatmentRaw>();
    public List<TreatmentRaw> TherapyList { get; } = new List<TreatmentRaw>();
    public List<TreatmentRaw> SurgeryList { get; } = new List<TreatmentRaw>();
    public List<PatientStateCaseRaw> PatientStateCaseList { get; } = new List<PatientStateCaseRaw>();
    public List<DistractorFilterRaw> DistractorFilterList { get; } = new List<DistractorFilterRaw>();
    public List<CheckUpPairRaw> CheckUpPairList { get; } = new List<CheckUpPairRaw>();
    public List<ScenarioSelectorDataRaw> ScenarioSelectorDataList { get; } = new List<ScenarioSelectorDataRaw>();
    public List<LessonSelectorDataRaw> LessonSelectorDataList { get; } = new List<LessonSelectorDataRaw>();
    public List<CheckTable> CheckTables { get; } = new List<CheckTable>();
    public List<Prompt> Prompts { get; } = new List<Prompt>();
    public List<DevelopmentStatus> DevelopmentStatuses { get; } = new List<DevelopmentStatus>();
    public List<CourseGroupDataRaw> CourseGroupDataList { get; } = new List<CourseGroupDataRaw>();
    public List<FlashCardsBundleRaw> FlashCardsBundlesRaw { get; } = new List<FlashCardsBundleRaw>();
    public List<UnitType> UnitTypes { get; } = new List<UnitType>();
    public List<Unit> Units { get; } = new List<Unit>();

    /// <summary>
    /// The id match is an exact, case-sensitive string comparison. An unknown id yields None, so a
    /// caller can tell that no handler exists. Several ids share an element type but fill separate
    /// lists, for example "Competence", "Specialization" and "Skill" all hold ScenarioFilter.
    /// </summary>
    public Opt<Func<string, Res>> GetObjectSetInstruction(string id) => id switch
    {
      "CheckupsV2" => ListOfInstruction<Cu>(CuList),
      "AdultPointsV2" => ListOfInstruction<Cp>(AdultCpList),
      "ChildPointsV2" => ListOfInstruction<Cp>(ChildCpList),
      "CheckUpStateV2" => ListOfInstruction<CuState>(CuStateList),
      "ContactPointGroupV2" => ListOfInstruction<Cpg>(CpgList),
      "ScenarioSelector" => ListOfInstruction<ScenarioSelectorDataRaw>(ScenarioSelectorDataList),
      "LessonSelector" => ListOfInstruction<LessonSelectorDataRaw>(LessonSelectorDataList),
      "Competence" => ListOfInstruction<ScenarioFilter>(CompetenceList),
      "Specialization" => ListOfInstruction<ScenarioFilter>(SpecializationList),
      "Skill" => ListOfInstruction<ScenarioFilter>(SkillList),
      "Patient" => ListOfInstruction<PatientRaw>(PatientList),
      "Gender" => ListOfInstruction<Gender>(GenderList),
      "Race" => ListOfInstruction<Race>(RaceList),
      "AgePeriod" => ListOfInstruction<AgePeriodRaw>(AgePeriodList),
      "Location" => ListOfInstruction<Location>(LocationList),
      "ScenarioType" => ListOfInstruction<ScenarioType>(ScenarioTypeList),
      "ICD10" => ListOfInstruction<Icd10Raw>(Icd10List),
      "DiagnosisDescription" => ListOfInstruction<DiagnosisDescriptionRaw>(DiagnosisDescriptionList),
      "Syndrome" => ListOfInstruction<SyndromeRaw>(SyndromeList),
      "Crb65Score" => ListOfInstruction<Crb65ScoreRaw>(Crb65ScoreList),
      "PlaceTreatment" => ListOfInstruction<PlaceTreatmentRaw>(PlaceTreatmentList),
      "Talvetec" => ListOfInstruction<TalvetecRaw>(TalvetecList),
      "PlaceTreatmentTalvetec" => ListOfInstruction<PlaceTreatmentTalvetecRaw>(PlaceTreatmentTalvetecList),
      "ATCCS" => ListOfInstruction<AtccsRaw>(AtccsList),
      "Dosage" => ListOfInstruction<DosageRaw>(DosageList),
      "ReleaseForm" => ListOfInstruction<ReleaseFormRaw>(ReleaseFormList),
      "TakingMethod" => ListOfInstruction<TakingMethodRaw>(TakingMethodList),
      "Recommendation" => ListOfInstruction<TreatmentRaw>(RecommendationList),
      "Therapy" => ListOfInstruction<TreatmentRaw>(TherapyList),
      "Surgery" => ListOfInstruction<TreatmentRaw>(SurgeryList),
      "PatientStateCase" => ListOfInstruction<PatientStateCaseRaw>(PatientStateCaseList),
      "DistractorFilter" => ListOfInstruction<DistractorFilterRaw>(DistractorFilterList),
      "CheckUpPair" => ListOfInstruction<CheckUpPairRaw>(CheckUpPairList),
      "CheckTables" => ListOfInstruction<CheckTable>(CheckTables),
      "Prompt" => ListOfInstruction<Prompt>(Prompts),
      "DevelopmentStatus" => ListOfInstruction<DevelopmentStatus>(DevelopmentStatuses),
      "CourseSelector" => ListOfInstruction<CourseGroupDataRaw>(CourseGroupDataList),
      "UnitType" => ListOfInstruction<UnitType>(UnitTypes),
      "Unit" => ListOfInstruction<Unit>(Units),
      "FlashCardsSelector" => ListOfInstruction<FlashCardsBundleRaw>(FlashCardsBundlesRaw),
      "Interface" => InterfaceInstruction(),
      _ => Opt<Func<string, Res>>.None(),
    };

    /// <summary>
    /// The returned function deserializes the whole JSON before clearing the target, so a parse
    /// error leaves the previous contents in place. On success the list holds exactly the new
    /// items, not a merge with the old ones.
    /// </summary>
    private static Opt<Func<string, Res>> ListOfInstruction<T>(List<T> target) => Opt<Func<string, Res>>.Some(json =>
    {
      try
      {
        var list = (List<T>)JsonConvert.DeserializeObject<ListOf<T>>(json);
        target.Clear();
        target.AddRange(list);
        return Res.Ok();
      }
      catch (Exception e)
      {
        // Any exception becomes an error result instead of propagating, so one bad object set does
        // not throw through the loader.
        return e;
      }
    });

    /// <summary>
    /// Writes no list in this class; it rebuilds the global text table from item id, as a string,
    /// to name.
    /// </summary>
    private static Opt<Func<string, Res>> InterfaceInstruction() => Opt<Func<string, Res>>.Some(json =>
    {
      try
      {
        var interfaceItemList = JsonConvert.DeserializeObject<ListOf<InterfaceItem>>(json).Items;
        // ToDictionary throws on a duplicate id. That exception is caught and returned as an
        // error, so TextData.Set is not called for that JSON.
        TextData.Set(interfaceItemList.ToDictionary(item => item.Id.ToString(), item => item.Name));
        return Res.Ok();
      }
      catch (Exception e)
      {
        return e;
      }
    });
  }
}
