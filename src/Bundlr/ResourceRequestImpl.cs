/*
 * A base request handle that holds one reference on its resource from construction until Dispose.
 * It takes its completion, success and error from the resource's load state. Subclasses supply
 * Progress and Load.
 */
using System;
using Async;
using UnityEngine;

namespace Bundlr {
  public sealed partial class Loader {

    private abstract class ResourceRequestImpl : IDisposable, AsyncFeedback, ResourceRequest {
      public ResourceRequestImpl(Resource resource) {
        Resource = resource;
        // Held until Dispose or finalization, so the resource cannot reset while this request is
        // alive.
        Resource.IncrReference();
      }

      #region Properties

      public abstract float Progress { get; }

      #endregion Properties

      #region Public functions

      public abstract YieldInstruction Load();

      #endregion Public functions

      #region AsyncFeedback implementation

      public bool IsComplete {
        get {
          // True once the resource is in either end state, Loaded or Error.
          return (Resource.LoadState == LoadState.Loaded) || (Resource.LoadState == LoadState.Error);
        }
      }

      public bool Success {
        get {
          return (Resource.LoadState == LoadState.Loaded);
        }
      }

      public string Error {
        get {
          return Resource.Error;
        }
      }
      #endregion AsyncFeedback implementation

      #region ResourceRequest implementation

      public string Name {
        get {
          return Resource.Name;
        }
      }

      #endregion ResourceRequest implementation

      #region IDisposable functions

      /// <summary>
      /// Only the first call gives back the reference, because Resource is cleared and later calls
      /// return early. SuppressFinalize keeps the finalizer from running again afterward.
      /// </summary>
      public void Dispose() {
        if (Resource == null) {
          return;
        }
        Resource.DecrReference();
        Resource = null;
        DisposeRequest();
        GC.SuppressFinalize(this);
      }

      #region Properties

      public Resource Resource { get; private set; }

      #endregion Properties

      ~ResourceRequestImpl() {
        // A request that is never disposed gives back its reference when it is collected.
        Dispose();
      }

      #endregion IDisposable functions

      #region Protected functions

      protected virtual void DisposeRequest() {
      }

      #endregion Protected functions
    }

  }
}
