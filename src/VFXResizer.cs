/*
 * Caches child particle systems on Awake, then rescales their start size and speed toward a
 * requested absolute scale.
 */
using UnityEngine;

public class VFXResizer: MonoBehaviour {

    private ParticleSystem[] _cachedParticle;
    private float lastScale = 1.0f;

    private void Awake()
    {
        _cachedParticle = GetComponentsInChildren<ParticleSystem>();
    }

    public void SetVFXScale(float scale)
    {
        if (_cachedParticle == null || lastScale == scale || scale == 0)
            return;

        // Going from 2 to 3 multiplies by 1.5, reaching triple the original values.
        float curScale = scale / lastScale;
        lastScale = scale;

        for (int i = 0; i < _cachedParticle.Length; i++)
        {
            _cachedParticle[i].startSize *= curScale;
            _cachedParticle[i].startSpeed *= curScale;
        }
    }
}
