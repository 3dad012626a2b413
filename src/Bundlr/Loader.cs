/*
 * Loads named Unity assets and scenes from asset bundles, and counts references so a bundle is
 * unloaded once nothing holds it. A builder records bundle names and sizes and the bundle list of
 * each resource, and Build turns them into shared Bundle and Resource objects. Loading a resource
 * takes a reference on each of its bundles, starts their loads, and waits until every bundle is
 * Loaded or in Error. It then runs the resource's own step and releases those references. Bundle
 * data comes from a provider through a completer. Jobs queue on two static workers shared by every
 * Loader.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Async;
using UnityEngine;

namespace Bundlr {
  public sealed partial class Loader {
    /// <summary>
    /// Set only by Build from whatever the builder was given. GetBundle is the only place that
    /// calls it.
    /// </summary>
    private BundleProvider _bundleProvider;
    /// <summary>
    /// Filled by Build and keyed by bundle name. Resources keep references to these same Bundle
    /// objects, so resources that share a bundle also share its load state and its reference count.
    /// </summary>
    private Dictionary<string, Bundle> _bundles = new Dictionary<string, Bundle>();
    private Dictionary<string, Resource> _resources = new Dictionary<string, Resource>();

    /// <summary>
    /// Static, so all Loader instances queue onto the same two workers. Bundle downloads and
    /// LevelLoadJob scene loads go to sBundleJobHandler. Asset extraction goes to sLoadJobHandler.
    /// </summary>
    private static readonly Worker sBundleJobHandler = new Worker();
    private static readonly Worker sLoadJobHandler = new Worker();

    /// <summary>
    /// Private, so a Loader can only be made through the builder's Build.
    /// </summary>
    private Loader() {}

    #region Static functions

    public static LoaderBuilder CreateBuilder() {
      return new LoaderBuilderImpl();
    }

    #endregion Static functions

    #region Public functions

    /// <summary>
    /// The callback gets null when the name is not registered. Otherwise it runs after the
    /// request's Load finishes and gets the request's Object.
    /// </summary>
    public YieldInstruction LoadAsset(string name, Action<UnityEngine.Object> callback) {
      return RoutineExecutor.StartRoutine(LoadAssetRoutine(name, callback));
    }

    /// <summary>
    /// The callback gets false for an unregistered name. Otherwise it gets the request's Success
    /// after the scene job has finished.
    /// </summary>
    public YieldInstruction LoadLevel(string name, bool additive, Action<bool> callback = null) {
      return RoutineExecutor.StartRoutine(LoadLevelRoutine(name, additive, callback));
    }

    /// <summary>
    /// For an unknown name, every registered resource name is logged with a "+ " prefix and null is
    /// returned. The resource type is not checked here. Building the request takes a reference on
    /// the resource, which Dispose gives back.
    /// </summary>
    public AssetRequest RequestAsset(string name) {
      var resource = GetResource(name);
      if(resource == null) { 
        foreach(var res in _resources.Keys) {
          Debug.Log("+ " + res);
        }
        return null;
      }
      return new AssetRequestImpl(resource);
    }

    /// <summary>
    /// Returns null for an unknown name and throws for a name registered as an asset. The additive
    /// flag is passed on to the scene job.
    /// </summary>
    public LevelRequest RequestLevel(string name, bool additive = false) {
      var resource = GetResource(name);
      if(resource == null) {
        return null;
      }
      var level = resource as Level;
      if(level == null) {
        throw new Exception(string.Format("Resource {0} is not a level", name));
      }
      return new LevelRequestImpl(resource, additive);
    }

    #endregion Public functions

    #region Item loading routines

    private IEnumerator LoadAssetRoutine(string name, Action<UnityEngine.Object> callback) {
      var request = RequestAsset(name);
      if(request == null) {
        if(callback != null) { callback(null); }
        yield break;
      }
      // Waits for the whole resource load, including its bundles, before reading the object.
      yield return request.Load();
      if(callback != null) { callback(request.Object); }
    }

    private IEnumerator LoadLevelRoutine(string name, bool additive, Action<bool> callback) {
      var request = RequestLevel(name, additive);
      if(request == null) {
        if(callback != null) { callback(false); }
        yield break;
      }
      yield return request.Load();
      if(callback != null) { callback(request.Success); }
    }

    #endregion Item loading routines

    #region Item Loading functions

    /// <summary>
    /// Runs the provider's routine on the executor. The provider reports back through the
    /// completer, which writes into a BundleRequest.
    /// </summary>
    private YieldInstruction GetBundle(string name, BundleRequestCompleter completer) {
      return RoutineExecutor.StartRoutine(_bundleProvider.GetBundle(name, completer));
    }

    private Resource GetResource(string name) {
      Resource resource = null;
      _resources.TryGetValue(name, out resource);
      return resource;
    }

    /// <summary>
    /// Forwards the job and the priority flag to the shared bundle worker. The returned task is
    /// polled for progress and completion.
    /// </summary>
    private Task AddBundleTask(Job job, bool priority = false) {
      return sBundleJobHandler.Add(job, priority);
    }

    private Task AddLoadTask(Job job, bool priority = false) {
      return sLoadJobHandler.Add(job, priority);
    }

    #endregion Item Loading functions

    #region LoaderBuilder implementation

    private class LoaderBuilderImpl : LoaderBuilder {
      private BundleProvider _provider = null;
      private Dictionary<string, BundleProperties> _bundles = new Dictionary<string, BundleProperties>();
      private Dictionary<string, ResourceProperties> _resources = new Dictionary<string, ResourceProperties>();

      public LoaderBuilderImpl() {
      }

      #region LoaderBuilder functions

      /// <summary>
      /// Duplicate names throw. Returns the builder so calls can be chained.
      /// </summary>
      public LoaderBuilder AddBundle(string name, long size) {
        BundleProperties bundle = null;
        if(_bundles.TryGetValue(name, out bundle)) {
          throw new Exception(string.Format("A bundle named {0} already exists", name));
        }
        bundle = new BundleProperties(name, size);
        _bundles.Add(name, bundle);
        return this;
      }

      /// <summary>
      /// The first name in bundles becomes the main bundle, the one AssetLoadJob extracts the asset
      /// from.
      /// </summary>
      public LoaderBuilder AddAsset(string name, string[] bundles) {
        AddResource(name, false, bundles);
        return this;
      }

      public LoaderBuilder AddLevel(string name, string[] bundles) {
        AddResource(name, true, bundles);
        return this;
      }

      public LoaderBuilder SetBundleProvider(BundleProvider provider) {
        _provider = provider; 
        return this;
      }

      #endregion LoaderBuilder functions

      /// <summary>
      /// Bundles must be added before resources, because GetBundles looks names up in
      /// loader._bundles. Each Build call makes fresh Bundle and Resource objects, so separate
      /// loaders share no load state.
      /// </summary>
      public Loader Build() {
        var loader = new Loader();
        loader._bundleProvider = _provider;
        AddBundles(loader);
        AddResources(loader);
        return loader;
      }

      private void AddResource(string name, bool isLevel, string[] bundles) {
        ResourceProperties resource = null;  
        if(_resources.TryGetValue(name, out resource)) {
          throw new Exception(string.Format("A resource named {0} already exists", name));
        }
        resource = new ResourceProperties(name, isLevel, bundles);
        _resources.Add(name, resource);
      }

      private void AddBundles(Loader provider) {
        foreach(var b in _bundles.Values) {
          var bundle = new Bundle(provider, b.Name, b.Size);
          provider._bundles.Add(bundle.Name, bundle);
        }
      }

      /// <summary>
      /// Throws on the first resource that names an unregistered bundle, so Build then returns no
      /// loader. Levels and assets differ only in the subclass created.
      /// </summary>
      private void AddResources(Loader provider) {
        foreach(var r in _resources.Values) {
          Bundle[] bundles;
          var success = GetBundles(provider, r.Bundles, out bundles);
          if(!success) {
            throw new Exception("Cannot retrieve all the bundles");
          }
          Resource resource = null;
          if(r.IsLevel) {
            resource = new Level(provider, r.Name, bundles);
          } else {
            resource = new Asset(provider, r.Name, bundles);
          }
          provider._resources.Add(resource.Name, resource);
        }
      }

      /// <summary>
      /// Returns false at the first missing name, with the array filled only up to that point. An
      /// empty name list gives an empty array and true.
      /// </summary>
      private bool GetBundles(Loader provider, string[] names, out Bundle[] bundles) {
        bundles = new Bundle[names.Length];
        for(int i = 0; i < names.Length; i++) {
          var name = names[i];
          Bundle bundle = null;
          var success = provider._bundles.TryGetValue(name, out bundle);
          if(!success) {
            return false;
          }
          bundles[i] = bundle;
        }
        return true;
      }
    }
    #endregion LoaderBuilder implementation

    #region Bundle, Resource implementation

    /// <summary>
    /// Loaded and Error are the end states that every waiting loop stops on. NotLoaded is the enum
    /// default, so new bundles and resources start there.
    /// </summary>
    private enum LoadState {
      NotLoaded,
      Loading,
      Loaded,
      Error
    }

    #region Bundle, Resource

    // Bundle information and operations
    private class Bundle {
      public Bundle(Loader provider, string name, long size) {
        Provider = provider;
        Name = name;
        Size = size;
        AssetBundle = null;
      }

      #region Properties

      public string Name { get; private set; }

      public long Size { get; private set; }

      public LoadState LoadState { get; private set; }

      public float LoadingProgress { get; private set; }

      public Loader Provider { get; private set; }

      public string Error { get; private set; }

      public AssetBundle AssetBundle { get; private set; }

      #endregion Properties

      #region Public functions

      public YieldInstruction Load() {
        return RoutineExecutor.StartRoutine(LoadRoutine());
      }

      public void IncrReference() {
        _refCount++;
      }

      /// <summary>
      /// A bundle is unloaded only when its count comes back to exactly zero. Example: two
      /// resources take it, giving 1 and then 2. Releasing one leaves 1, and releasing the other
      /// gives 0, which unloads it.
      /// </summary>
      public void DecrReference() {
        _refCount--;
        if(_refCount == 0) {
          Unload();
        }
      }

      #endregion Public functions

      #region Private functions

      private int _refCount = 0;

      /// <summary>
      /// Unload(false) frees the bundle data but keeps objects already loaded from it. The state
      /// goes back to NotLoaded, so the next Load runs a new job.
      /// </summary>
      private void Unload() {
        if(AssetBundle != null) { AssetBundle.Unload(false); }
        LoadingProgress = 0.0f;
        Error = null;
        LoadState = LoadState.NotLoaded;
      }

      /// <summary>
      /// Only the call that finds the bundle NotLoaded runs the job, copying the task's progress
      /// each frame. Later callers just poll until the state reaches Loaded or Error. The job and
      /// the task are both disposed when the load ends.
      /// </summary>
      private IEnumerator LoadRoutine() {
        if(LoadState == LoadState.NotLoaded) {
          LoadState = LoadState.Loading;
          using(var job = new BundleLoadJob(this)) {
            using(var task = Provider.AddBundleTask(job, false)) {
              while(!task.IsComplete) {
                LoadingProgress = task.Progress;
                yield return null;
              }
              if(task.Success) {
                AssetBundle = job.AssetBundle;
                LoadingProgress = 1.0f;
                LoadState = LoadState.Loaded;
              } else {
                Error = task.Error;
                LoadState = LoadState.Error;
              }
            }
          }
        } else {
          // Returns at once if the bundle is already Loaded or in Error.
          while((LoadState != LoadState.Loaded) && (LoadState != LoadState.Error)) {
            yield return null;
          }
        }
      }
      #endregion Private functions
    }

    // Resource information and operations
    private abstract class Resource {
      /// <summary>
      /// Kept in the builder's order. Index 0 is MainBundle, and UpdateProgress divides by this
      /// length plus one.
      /// </summary>
      private Bundle[] _bundles;
      private int _refCount = 0;

      public Resource(Loader provider, string name, Bundle[] bundles) {
        Provider = provider;
        Name = name;
        _bundles = bundles;
      }

      #region Properties

      public string Name { get; private set; }

      public Loader Provider { get; private set; }

      public LoadState LoadState { get; protected set; }

      public float LoadingProgress { get; private set; }

      /// <summary>
      /// The resource step's share of the progress. Subclasses set it while their step runs, and
      /// LoadRoutine forces it to 1 at the end.
      /// </summary>
      public float ResourceLoadingProgress { get; protected set; }

      public string Error { get; protected set; }

      public Bundle MainBundle {
        get {
          return _bundles[0];
        }
      }

      public IEnumerable<Bundle> Bundles {
        get {
          foreach(var b in _bundles) {
            yield return b;
          }
        }
      }

      #endregion Properties

      #region Public functions

      public YieldInstruction Load() {
        return RoutineExecutor.StartRoutine(LoadRoutine());
      }

      public void IncrReference() {
        _refCount++;
      }

      public void DecrReference() {
        _refCount--;
        if(_refCount == 0) {
          Unload();
        }
      }
      #endregion Public functions

      #region Private functions

      /// <summary>
      /// The resource holds its own reference on each bundle only while this routine runs. For an
      /// asset with no other holder, the count goes 0 to 1 and back to 0 at the end, so the bundle
      /// unloads right after extraction. Unload(false) keeps the extracted object.
      /// </summary>
      private IEnumerator LoadRoutine() {
        if(LoadState == LoadState.NotLoaded) {
          LoadState = LoadState.Loading;
          foreach(var bundle in Bundles) {
            bundle.IncrReference();
            // A bundle that is already Loaded is skipped. Otherwise Load either starts the job or
            // joins the one already running.
            if(bundle.LoadState != LoadState.Loaded) {
              bundle.Load();
            }
          }
          yield return WaitForBundles();
          // Any failed bundle marks the resource Error. If several failed, the message of the last
          // one in order is kept.
          foreach(var bundle in Bundles) {
            if(bundle.LoadState == LoadState.Error) {
              LoadState = LoadState.Error;
              Error = bundle.Error;
            }
          }
          if(LoadState != LoadState.Error) {
            // The resource's own step is skipped when a bundle failed.
            yield return RoutineExecutor.StartRoutine(LoadResource());
          }
          // Set to 1 even on error, so a finished resource reports full progress.
          ResourceLoadingProgress = 1.0f;
          UpdateProgress();
          foreach(var bundle in Bundles) {
            bundle.DecrReference();
          }
        } else {
          // A concurrent or repeated call waits for the first load's end state.
          while((LoadState != LoadState.Loaded) && (LoadState != LoadState.Error)) {
            yield return null;
          }
        }
      }

      private YieldInstruction WaitForBundles() {
        return RoutineExecutor.StartRoutine(WaitForBundlesRoutine());
      }

      /// <summary>
      /// Progress is refreshed before each check, so it also advances on the frame the last bundle
      /// finishes. The wait ends only when every bundle is Loaded or in Error.
      /// </summary>
      private IEnumerator WaitForBundlesRoutine() {
        bool finished;
        do {
          UpdateProgress();
          finished = true;
          foreach(var bundle in _bundles) {
            if((bundle.LoadState != LoadState.Loaded) && (bundle.LoadState != LoadState.Error)) {
              finished = false;
              break;
            }
          }
          if(!finished) {
            yield return null;
          }
        } while(!finished);
      }

      /// <summary>
      /// The base step does nothing. Level overrides it only to mark itself Loaded, so a level's own scene load is
      /// driven by LevelRequestImpl instead.
      /// </summary>
      protected virtual IEnumerator LoadResource() {
        yield break;
      }

      /// <summary>
      /// Resets only the resource's own state. The bundles were already released at the end of
      /// LoadRoutine.
      /// </summary>
      private void Unload() {
        UnloadResource();
        LoadState = LoadState.NotLoaded;
      }

      protected virtual void UnloadResource() {
      }

      #endregion Private functions

      #region Progress functions

      /// <summary>
      /// The mean of each bundle's progress and the resource step's progress. Example: three
      /// bundles at 1, 1 and 0.5 with the step at 0 give 2.5 / 4 = 0.625.
      /// </summary>
      private void UpdateProgress() {
        var total = 0.0f;
        foreach(var bundle in _bundles) {
          total = total + bundle.LoadingProgress;
        }
        total = total + ResourceLoadingProgress;
        LoadingProgress = total / (_bundles.Length + 1);
      }

      #endregion Progress functions
    }
    #endregion Bundle, Resource

    #region Task implementation

    private class BundleLoadJob : IDisposable, Job {
      public BundleLoadJob(Bundle info) {
        Bundle = info;
      }

      public Bundle Bundle { get; private set; }

      public AssetBundle AssetBundle { get; private set; }

      #region Job functions

      /// <summary>
      /// Creates a BundleRequest, hands its completer to the provider, and passes the request's
      /// progress to the task each frame. On success it loads every Shader in the bundle before
      /// resolving. On failure it rejects with the request's error. The request is disposed when
      /// the routine ends.
      /// </summary>
      public IEnumerator Execute(TaskCompleter taskCompleter) {
        using(var request = new BundleRequest(Bundle.Name)) {
          var requestCompleter = request.Completer;
          Bundle.Provider.GetBundle(Bundle.Name, requestCompleter);

          while(!request.IsComplete) {
            taskCompleter.Update(request.Progress);
            yield return null;
          }

          if(request.Success) {
            AssetBundle = request.AssetBundle;
            AssetBundle.LoadAllAssets(typeof(Shader));
            taskCompleter.Resolve();
          } else {
            taskCompleter.Reject(request.Error);
          }
        }
      }

      #endregion Job functions

      #region IDisposable functions

      public void Dispose() {
        Bundle = null;
        AssetBundle = null;
      }

      #endregion IDisposable functions
    }

    private class LevelLoadJob : IDisposable, Job {
      public LevelLoadJob(Level info, bool additive) {
        Info = info;
        Additive = additive;
      }

      public Level Info { get; private set; }

      public bool Additive { get; private set; }

      #region Job functions

      /// <summary>
      /// Starts the scene load by name, additive or not, and polls isDone. Progress is forced to 1
      /// at the end. This job only resolves and never rejects.
      /// </summary>
      public IEnumerator Execute(TaskCompleter completer) {
        var request = 
          !Additive ? 
            Application.LoadLevelAsync(Info.Name) :
            Application.LoadLevelAdditiveAsync(Info.Name);

        while(!request.isDone) {
          completer.Update(request.progress);
          yield return null;
        }
        completer.Update(1.0f);
        completer.Resolve();
      }

      #endregion Job functions

      #region IDisposable functions

      public void Dispose() {
        Info = null;
      }

      #endregion IDisposable functions
    }

    private class AssetLoadJob : IDisposable, Job {
      public AssetLoadJob(Asset info) {
        Asset = info;
      }

      public Asset Asset { get; private set; }

      public UnityEngine.Object Object { get; private set; }

      #region Job functions

      /// <summary>
      /// Needs the main bundle's AssetBundle to be loaded already. It loads the asset whose name
      /// matches the resource name, and a null result rejects the task.
      /// </summary>
      public IEnumerator Execute(TaskCompleter completer) {
        var bundle = Asset.MainBundle.AssetBundle;
        var request = bundle.LoadAssetAsync(Asset.Name, typeof(UnityEngine.Object));

        while(!request.isDone) {
          completer.Update(request.progress);
          yield return null;
        }
        completer.Update(1.0f);
        var loadedAsset = request.asset;
        if(loadedAsset != null) {
          Object = loadedAsset;
          completer.Resolve();
        } else {
          completer.Reject(string.Format("Unable to load the asset {0} from its main bundle {1}", 
            Asset.Name, Asset.MainBundle.Name));
        }
      }

      #endregion Job functions

      #region IDisposable functions

      public void Dispose() {
        Asset = null;
        Object = null;
      }

      #endregion IDisposable functions
    }

    #endregion Task implementation

    #region Bundle loading

    private class BundleProperties {
      public readonly string Name;
      public readonly long Size;

      public BundleProperties(string name, long size) {
        Name = name;
        Size = size;
      }
    }

    /// <summary>
    /// Only the first Complete or Reject counts. Later completions and progress updates are
    /// ignored. Error starts as an empty string rather than null.
    /// </summary>
    private class BundleRequest : IDisposable, AsyncFeedback {
      public BundleRequest(string name) {
        Name = name;
        Error = string.Empty;
        Completer = new BundleRequestCompleterImpl(this);
      }

      #region IDisposable functions

      /// <summary>
      /// Drops all references and disposes the completer, which cuts the completer's link back to
      /// this request.
      /// </summary>
      public void Dispose() {
        Name = null;
        Error = null;
        AssetBundle = null;
        if(Completer != null) {
          (Completer as BundleRequestCompleterImpl).Dispose();
          Completer = null;
        }
      }

      ~BundleRequest() {
        Dispose();
      }

      #endregion IDisposable functions

      #region AsyncFeedback implementation

      public bool IsComplete { get; private set; }

      public bool Success { get; private set; }

      public float Progress { get; private set; }

      public string Error { get; private set; }

      #endregion AsyncFeedback implementation

      #region Properties

      public String Name { get; private set; }

      public BundleRequestCompleter Completer { get; private set; }

      public AssetBundle AssetBundle { get; private set; }

      #endregion Properties

      #region Load functions

      public void Complete(AssetBundle bundle) {
        if(!IsComplete) {
          AssetBundle = bundle;
          Progress = 1.0f;
          Success = true;
          IsComplete = true;
        }
      }

      public void Reject(string error) {
        if(!IsComplete) {
          Progress = 1.0f;
          Error = error;
          Success = false;
          IsComplete = true;
        }
      }

      public void Update(float progress) {
        if(!IsComplete) {
          Progress = progress;
        }
      }
      #endregion Load functions
    }

    /// <summary>
    /// Gives the provider only the completion methods, each forwarded to the request it was made
    /// for.
    /// </summary>
    private class BundleRequestCompleterImpl : IDisposable, BundleRequestCompleter {
      public BundleRequestCompleterImpl(BundleRequest request) {
        _request = request;
      }

      #region BundleRequestCompleter functions

      public void Complete(AssetBundle bundle) {
        _request.Complete(bundle);
      }

      public void Reject(string error) {
        _request.Reject(error);
      }

      public void Update(float progress) {
        _request.Update(progress);
      }

      #endregion BundleRequestCompleter functions

      #region IDisposable functions

      public void Dispose() {
        _request = null;
      }

      ~BundleRequestCompleterImpl() {
        Dispose();
      }

      #endregion IDisposable functions
          
      #region Private variables

      private BundleRequest _request;
      #endregion Private variables
    }

    #endregion Bundle loading

    #region Resource building

    private class ResourceProperties {
      public readonly string Name;
      public readonly bool IsLevel;
      public readonly string[] Bundles;

      public ResourceProperties(string name, bool isLevel, string[] bundles) {
        Name = name;
        IsLevel = isLevel;
        Bundles = bundles;
      }
    }

    private class Asset : Resource {
      public Asset(Loader provider, string name, Bundle[] bundles) :
        base(provider, name, bundles) {
      }

      #region Properties

      public UnityEngine.Object Object { get; private set; }

      /// <summary>
      /// Runs the asset job on the load worker with priority set, and mirrors its progress into
      /// ResourceLoadingProgress. On completion it sets the end state, either Loaded with the
      /// object or Error with the task's message.
      /// </summary>
      protected override IEnumerator LoadResource() {
        using(var job = new AssetLoadJob(this)) {
          using(var task = Provider.AddLoadTask(job, true)) {
            while(!task.IsComplete) {
              ResourceLoadingProgress = task.Progress;
              yield return null;
            }
            if(task.Success) {
              Object = job.Object;
              LoadState = LoadState.Loaded;
            } else {
              LoadState = LoadState.Error;
              Error = task.Error;
            }
          }
        }
      }

      /// <summary>
      /// Clears only this resource's reference to the object.
      /// </summary>
      protected override void UnloadResource() {
        Object = null;
      }

      #endregion Properties
    }

    private class Level : Resource {
      public Level(Loader provider, string name, Bundle[] bundles) :
        base(provider, name, bundles) {
      }

      protected override IEnumerator LoadResource() {
        LoadState = LoadState.Loaded;
        yield break;
      }

    }

    #endregion Resource building

    #region Async'd ResourceRequests

    private class AssetRequestImpl : ResourceRequestImpl, AssetRequest {
      public AssetRequestImpl(Resource resource) : base(resource) {
      }

      public override float Progress {
        get {
          return Resource.LoadingProgress;
        }
      }

      public override YieldInstruction Load() {
        return Resource.Load();
      }

      public UnityEngine.Object Object {
        get {
          var asset = Resource as Asset;
          return asset.Object;
        }
      }
    }

    private class LevelRequestImpl : ResourceRequestImpl, LevelRequest {
      float _levelLoadProgress = 0.0f;

      public LevelRequestImpl(Resource resource, bool additive) : base(resource) {
        Additive = additive;
      }

      /// <summary>
      /// Averages the resource progress and the scene progress. Example: a fully loaded resource
      /// (1.0) with the scene at 0.4 gives 0.7.
      /// </summary>
      public override float Progress {
        get {
          var total = Resource.LoadingProgress + _levelLoadProgress;
          var mean = total / 2;
          return mean;
        }
      }

      public bool Additive { get; private set; }

      public override YieldInstruction Load() {
        return RoutineExecutor.StartRoutine(LoadRoutine());
      }

      #region Private functions

      /// <summary>
      /// The scene can only start once the level's bundles are loaded: their jobs go ahead of the
      /// scene job in the bundle worker's queue, also when the level is already Loaded.
      /// </summary>
      private IEnumerator LoadRoutine() {
        // Takes its own bundle references before level.Load. level.Load gives back its references
        // when it ends, so without these the count would drop to zero and the bundles would unload
        // before the scene job runs.
        var level = Resource as Level;
        foreach(var bundle in level.Bundles) {
          bundle.IncrReference();
          bundle.Load();
        }
        yield return level.Load();
        using(var job = new LevelLoadJob(level, Additive)) {
          var provider = level.Provider;
          // The scene job goes to the bundle worker, not the load worker.
          using(var task = provider.AddBundleTask(job, false)) {
            while(!task.IsComplete) {
              _levelLoadProgress = task.Progress;
              yield return null;
            }
          }
        }
        // Gives back the references taken above. Bundles held by no one else unload here.
        foreach(var bundle in level.Bundles) {
          bundle.DecrReference();
        }
      }

      #endregion Private functions
    }

    #endregion Async'd ResourceRequests

    #endregion Bundle, Resource implementation
  }
}
