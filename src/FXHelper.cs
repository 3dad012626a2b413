/*
 * Pools particle-effect instances by name so they can be replayed without instantiating each time.
 * Awake builds a name-to-template table and sets the static Instance, so it must run before any
 * request. GetOrCreateEffect hands out a pooled or new instance, and PlayInstantEffect places,
 * plays and tracks it. Each frame Update drops destroyed effects and passes stopped ones to
 * RecycleEffect, which runs the end callback, deactivates the object and returns it to its pool.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class FXHelper : MonoBehaviour
{
    public static FXHelper Instance;

    public float BombRadius = 3.5f;
    public float BombMultiply = 1.1f;

    [Serializable]
    public class Effect
    {
        public string Name;
        public ParticleSystem Original;
        public ParticleSystem Fx;
        public Transform CachedTransform { get; set; }
        public GameObject CachedGameObject { get; set; }
        public Action OnEffectEnded { get; set; }
    }

    public List<Effect> EffectPrefabs = new List<Effect> ();
    private Dictionary<string, ParticleSystem> _prefabs = new Dictionary<string, ParticleSystem> ();
    private Dictionary<string, List<Effect>> _effectsPool = new Dictionary<string, List<Effect>> ();
    private List<Effect> _effectsPlaying = new List<Effect> ();

    private Transform _cachedTransform;
    public List<Effect> EffectsPlaying { get {return _effectsPlaying; } }

    // Use this for initialization
    void Awake ()
    {
        Instance = this;
        _cachedTransform = transform;
        
        for (int i = 0; i < EffectPrefabs.Count; ++i)
        {
            // The Fx field, not Original, becomes the template here; if two entries share a Name,
            // the later one wins.
            _prefabs [EffectPrefabs [i].Name] = EffectPrefabs [i].Fx;
        }
    }
	
    // Update is called once per frame
    void Update ()
    {
        // RemoveAt shifts the next entry into slot i, so i is stepped back to avoid skipping that
        // entry.
        for (int i = 0; i < _effectsPlaying.Count; ++i)
        {
            // A destroyed Unity object compares equal to null, so such an effect is dropped
            // without being pooled.
            if (_effectsPlaying [i].Fx == null)
            {
                _effectsPlaying.RemoveAt (i);
                i--;
            }
            else if (_effectsPlaying [i].Fx.isStopped)
            {
                RecycleEffect (_effectsPlaying [i]);
                _effectsPlaying.RemoveAt (i);
                i--;
            }
        }
    }

    public Effect GetOrCreateEffect (string keyName, bool forceCreation = false)
    {
        List<Effect> poolEffects = null;
        Effect fx;
        // The pool works last-in first-out; forceCreation skips it even when instances are
        // waiting.
        if (!forceCreation && _effectsPool.TryGetValue (keyName, out poolEffects) && poolEffects.Count > 0)
        {
            fx = poolEffects [poolEffects.Count - 1];
          
            fx.CachedGameObject.SetActive (true);
            poolEffects.RemoveAt (poolEffects.Count - 1);
            return fx;
        }

        fx = new Effect ();
        fx.Name = keyName;
        // A name missing from the template table makes this indexer throw KeyNotFoundException.
        fx.Original = _prefabs [keyName];
        fx.Fx = InstantiateEffect (fx.Original);
        fx.CachedTransform = fx.Fx.transform;
        fx.CachedGameObject = fx.Fx.gameObject;
        fx.CachedTransform.parent = _cachedTransform;
        
        // The new instance is not tracked by Update until it is passed to PlayInstantEffect.
        return fx;
    }

    public void RecycleEffect (Effect fx)
    {
        List<Effect> poolEffects = null;
        fx.CachedTransform.rotation = Quaternion.identity;

        // The callback is cleared after it runs so that a reused instance does not fire it again.
        if (fx.OnEffectEnded != null)
        {
            fx.OnEffectEnded ();
            fx.OnEffectEnded = null;
        }

        if (_effectsPool.TryGetValue (fx.Name, out poolEffects))
        {
            _effectsPool [fx.Name].Add (fx);
        }
        else
        {
            _effectsPool [fx.Name] = new List<Effect> { fx };
        }
        fx.CachedGameObject.SetActive (false);
        fx.CachedTransform.parent = _cachedTransform;
    }

    public void PlayInstantEffect (string fxName, Vector3 position, Quaternion rotation, Action onEffectEnded = null)
    {
        PlayInstantEffect (GetOrCreateEffect (fxName), position, rotation, onEffectEnded);
    }

    public void PlayInstantEffect (Effect fx, Vector3 position, Quaternion rotation, Action onEffectEnded = null)
    {
        fx.CachedTransform.position = position;
        fx.CachedTransform.rotation = rotation;

        fx.OnEffectEnded = onEffectEnded;
        fx.Fx.Play ();
        _effectsPlaying.Add (fx);
    }

    private ParticleSystem InstantiateEffect (ParticleSystem fx)
    {
        return UnityEngine.Object.Instantiate (fx);
    }
}
