/*
 * Loads assets and scenes through a provider set with a builder. Callers either create a request
 * and start it with Load, or use the one-call helpers, which run that request in a routine and
 * then invoke a callback. Each request gives the provider a completer that forwards progress,
 * resolution and rejection into the request's fields. For levels, the scene itself is loaded by
 * name through Unity only after the provider succeeds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Async;
using UnityEngine;

namespace Loadr
{
	public class Loader
	{
		private readonly ResourceProvider _provider;


		#region Loader instantiating & using

		/// <summary>
		/// Private, so loaders can only be made through Builder; the provider stays fixed for the
		/// loader's lifetime.
		/// </summary>
		private Loader(ResourceProvider provider)
		{
			_provider = provider;
		}

		public static LoaderBuilder Builder()
		{
			return new LoaderBuilderImpl();
		}
		public AssetRequest RequestAsset(string name)
		{
			// Creating a request does not start loading; call Load on it.
			return new AssetRequestImpl(this, name);
		}
		public LevelRequest RequestLevel(string name)
		{
			return new LevelRequestImpl(this, name);
		}
		public YieldInstruction LoadAsset(string name, Action<UnityEngine.Object> callback = null)
		{
			return RoutineExecutor.StartRoutine(LoadAssetRoutine(name, callback));
		}
		public YieldInstruction LoadLevel(string name, Action<bool> callback = null)
		{
			return RoutineExecutor.StartRoutine(LoadLevelRoutine(name, false, callback));
		}
		public YieldInstruction LoadLevelAdditive(string name, Action<bool> callback = null)
		{
			return RoutineExecutor.StartRoutine(LoadLevelRoutine(name, true, callback));
		}

		private IEnumerator LoadAssetRoutine(string name, Action<UnityEngine.Object> callback)
		{
			var request = RequestAsset(name);
			yield return request.Load();

			// If the provider rejected, Asset is still null here, so the callback receives null.
			if(callback != null)
				callback(request.Asset);
		}
		private IEnumerator LoadLevelRoutine(string name, bool additive, Action<bool> callback)
		{
			var request = RequestLevel(name);
			yield return request.Load();
			
			// The scene is loaded only after the provider succeeds; the callback reports the
			// provider's result, which the scene load does not change.
			if(request.Success){
				if(additive) yield return request.LoadLevelAdditive();
				else yield return request.LoadLevel();
			}
			
			if(callback != null)
				callback(request.Success);
		}
		#endregion

		#region ResourceRequest implementations
		
		/// <summary>
		/// Holds the state shared by both request kinds. Providers write it only through a
		/// completer, and callers read it through the properties.
		/// </summary>
		private abstract class ResourceRequestImpl : AsyncFeedback, ResourceRequest
		{
			protected readonly Loader _loader;

			protected string _name;
			protected float _progress;
			protected bool _complete;
			protected string _error;
			protected bool _success;

			public ResourceRequestImpl(Loader loader, string path)
			{
				_loader = loader;
				_name = path;
			}

			public abstract YieldInstruction Load();
			
			public Loader Loader { get{ return _loader; } }
			public bool IsComplete { get{ return _complete; } }
			public float Progress { get{ return _progress; } }
			public string Error { get{ return _error; } }
			public bool Success { get{ return _success; } }

			#region ResourceRequestCompleter
			public void Update(float progress)
			{
				_progress = progress;
			}
			public void Complete(bool success)
			{
				_complete = true;
				_success = success;
			}
			/// <summary>
			/// Rejecting marks the request as complete and unsuccessful, so IsComplete is true and
			/// Success is false, and the message is kept in Error.
			/// </summary>
			public void Reject(string error)
			{
				Complete(false);
				_error = error;
			}
			#endregion
		}
		/// <summary>
		/// Wraps a request so providers see only the completer interface; subclasses add the
		/// Resolve that fits their request kind.
		/// </summary>
		private abstract class RequestCompleterImpl<RequestType> : RequestCompleter where RequestType : ResourceRequestImpl
		{
			protected readonly RequestType _request;
			
			public RequestCompleterImpl(RequestType request)
			{
				_request = request;
			}
			
			public void Update(float progress)
			{
				_request.Update(progress);
			}
			public void Reject(string error)
			{
				_request.Reject(error);
			}
		}
		private class AssetRequestImpl : ResourceRequestImpl, AssetRequest
		{
			private UnityEngine.Object _asset;

			public AssetRequestImpl(Loader loader, string path) : base(loader, path)
			{}

			public UnityEngine.Object Asset { get{ return _asset; } }

			public override YieldInstruction Load()
			{
				var completer = new AssetRequestCompleterImpl(this);
				// The nested class reads the loader's private provider directly, and each Load
				// call starts a fresh provider routine with a new completer.
				var routine = _loader._provider.LoadAsset(_name, completer);
				return RoutineExecutor.StartRoutine(routine);
			}
			
			#region Completer implementations
			private class AssetRequestCompleterImpl : RequestCompleterImpl<AssetRequestImpl>, AssetRequestCompleter
			{
				public AssetRequestCompleterImpl(AssetRequestImpl request) : base(request)
				{}
				
				public void Resolve(UnityEngine.Object asset)
				{
					_request.Resolve(asset);
				}
			}
			#endregion
			#region AssetRequest protected methods
			public void Resolve(UnityEngine.Object asset)
			{
				// The asset is stored before Complete, so it is in place by the time the request
				// reports success.
				_asset = asset;
				Complete(true);
			}
			#endregion
		}
		private class LevelRequestImpl : ResourceRequestImpl, LevelRequest
		{
			public LevelRequestImpl(Loader loader, string path) : base(loader, path)
			{}

			public override YieldInstruction Load()
			{
				var completer = new LevelRequestCompleterImpl(this);
				var routine = _loader._provider.LoadLevel(_name, completer);
				return RoutineExecutor.StartRoutine(routine);
			}

			#region Completer implementations
			private class LevelRequestCompleterImpl : RequestCompleterImpl<LevelRequestImpl>, LevelRequestCompleter
			{
				public LevelRequestCompleterImpl(LevelRequestImpl request) : base(request)
				{}
				
				public void Resolve()
				{
					_request.Resolve();
				}
			}
			#endregion
			#region LevelRequest protected methods
			public void Resolve()
			{
				Complete(true);
			}
			#endregion

			#region LevelRequest methods
			public AsyncOperation LoadLevel()
			{
				// Uses the same name the provider was asked for, so the provider's name and the
				// scene name must match.
				return Application.LoadLevelAsync(_name);
			}
			public AsyncOperation LoadLevelAdditive()
			{
				return Application.LoadLevelAdditiveAsync(_name);
			}
			#endregion
		}
		#endregion

		private class LoaderBuilderImpl : LoaderBuilder
		{
			private ResourceProvider _provider;

			public LoaderBuilderImpl()
			{}
			
			#region LoaderBuilder implementation
			
			/// <summary>
			/// SetProvider must be called first; otherwise the loader holds null and any Load call
			/// fails when it reaches the provider.
			/// </summary>
			public Loader Build()
			{
				return new Loader(_provider);
			}

			public LoaderBuilder SetProvider (ResourceProvider provider)
			{
				_provider = provider;
				// Returns itself so calls can be chained, as in Builder().SetProvider(p).Build().
				return this;
			}
			
			#endregion
		}
	}
}
