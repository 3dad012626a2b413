/*
 * Drives a power-up particle effect built from directional groups of child particle systems. Awake
 * caches every child ParticleSystem and maps each group's particles to their cache indices, and
 * SetVFXScale and SetVFXDirection do nothing until that cache exists. SetVFXDirection picks an
 * angle layout for each power, plays or stops each group through EmitGroupAtAngle and StopGroup,
 * and starts a start sound plus a looping sound. SetVFXScale rescales all cached particles
 * relative to the last scale it applied.
 */
using UnityEngine;

public class BoovCustomVFX : MonoBehaviour
{
	public string				SoundLineStart;
	public string				SoundXStart;
	public string				SoundBombStart;
	
	public string				SoundLineLoop;
	public string				SoundBombLoop;
	public string				SoundXLoop;
	
	/// <summary>
	/// Slot meaning is fixed by SetVFXDirection: slots 0 to 7 are rotated through their transform,
	/// 8 and 9 through particle start rotation, and 10 is played without rotation.
	/// </summary>
	public GameObject[]			DirectionnalGroup;
	public ParticleSystem[]		ExcludedBomb;
	
	private ParticleSystem[]	_cachedParticle;
	private Transform			_cachedTransform;

	/// <summary>
	/// For each group, the index in _cachedParticle of each of its particle systems, or -1 when not
	/// found; the row is null for empty or missing groups.
	/// </summary>
	private int[][]				_indexTable;

	private AudioObject			loopingSound;
	
	/// <summary>
	/// Scale currently baked into the particles, so rescaling works by ratio rather than from
	/// stored original values.
	/// </summary>
	private float				lastScale = 1.0f;

	
	private void Awake()
	{
		_cachedTransform = transform;
		
		// Called without includeInactive, so particle systems under inactive objects are not
		// cached and their group entries stay -1.
		_cachedParticle = GetComponentsInChildren<ParticleSystem>();
		
		if (DirectionnalGroup != null && DirectionnalGroup.Length > 0)
		{
			_indexTable = new int[DirectionnalGroup.Length][];
			
			for (int j = 0; j < DirectionnalGroup.Length; j++)
			{
				if (DirectionnalGroup[j] != null)
				{
					ParticleSystem[] allParticles = DirectionnalGroup[j].GetComponentsInChildren<ParticleSystem>();
					if (allParticles != null && allParticles.Length > 0)
					{
						_indexTable[j] = new int[allParticles.Length];
						for (int i = 0; i < allParticles.Length; i++)
						{
							_indexTable[j][i] = -1;
							for (int k = 0; k < _cachedParticle.Length; k++)
							{
								if (_cachedParticle[k] == allParticles[i])
								{
									_indexTable[j][i] = k;
									break;
								}
							}
						}
					}
				}
			}
		}
	}


	public void SetVFXScale(float scale)
	{
		// A zero scale is skipped because it would zero every value and make the next ratio divide
		// by zero.
		if (_cachedParticle == null || lastScale == scale || scale == 0)
			return ;

		// Example: going from 1 to 2 gives ratio 2; a later call with 3 gives 1.5, leaving sizes
		// at three times the original.
		float ratio = scale / lastScale;
		lastScale = scale;
		
		for (int i = 0; i < _cachedParticle.Length; i++)
		{
			_cachedParticle[i].startSize *= ratio;
			_cachedParticle[i].startSpeed *= ratio;
			Transform t = _cachedParticle[i].transform;
			// Only x is scaled; y is forced to 0 and z is kept as it is.
			t.localPosition = new Vector3(t.localPosition.x * ratio, 0, t.localPosition.z);
		}
	}
	
    public void SetVFXDirection(Boov.Powers typeEffect, bool silentSound = false)
    {   
		if (_cachedParticle == null)
			return ;

		// Runs before the switch, so even a silent call or an unhandled power stops the previous
		// loop.
		ClearLoopingSound();
		
		float BaseAngle		= 0;
		float RotateStep	= 0;
		int		nbGroup		= 0; 
		
      	switch (typeEffect)
      	{
			case Boov.Powers.Bomb:
				BaseAngle	= 0;
				nbGroup		= 8;
				RotateStep	= 90.0f;
				if(!silentSound)
				{
					PlaySound(SoundBombStart);
					PlaySound(SoundBombLoop, true);
				}
				break;
			
			case Boov.Powers.VerticalLane:
				BaseAngle	= 90.0f;
				nbGroup		= 2;
				RotateStep	= 180.0f;
				if(!silentSound)
				{
					PlaySound(SoundLineStart);
					PlaySound(SoundLineLoop, true);
				}
				break;
			
			case Boov.Powers.HorizontalLane:
				BaseAngle	= 0.0f;
				nbGroup		= 2;
				RotateStep	= 180.0f;
				if(!silentSound)
				{
					PlaySound(SoundLineStart);
					PlaySound(SoundLineLoop, true);
				}
				break;			
			
			case Boov.Powers.XClear:
				BaseAngle	= 45.0f;
				nbGroup		= 4;
				RotateStep	= 90.0f;
				if(!silentSound)
				{
					PlaySound(SoundXStart);
					PlaySound(SoundXLoop, true);
				}
				break;			
			
			case Boov.Powers.CrossClear:
				BaseAngle	= 0;
				nbGroup		= 4;
				RotateStep	= 90.0f;
				break;
			
			default:
				return ;
      	}

		int i;
		for (i = 0; i < nbGroup; i++)
			EmitGroupAtAngle(i, BaseAngle + (i * RotateStep) + (i < 4 ? 0 : 45.0f));
		for (i = nbGroup; i < 8; i++)
			StopGroup(i);

		if (nbGroup == 8) // BOMB case
		{
			StopGroup(8);
			StopGroup(9);
			EmitGroupAtAngle(10, 0.0f);
			if (ExcludedBomb != null && ExcludedBomb.Length > 0)
				for (int j = 0; j < ExcludedBomb.Length; j++)
					ExcludedBomb[j].Stop();
		}
		else if (nbGroup > 2) // XClear & CrossClear
		{
			EmitGroupAtAngle(8, BaseAngle + 90.0f);
			EmitGroupAtAngle(9, BaseAngle + 180.0f);
			if (typeEffect == Boov.Powers.CrossClear)
				EmitGroupAtAngle(10, 0.0f);
			else
				StopGroup(10);
		}
		else // Line case
		{
			EmitGroupAtAngle(8, BaseAngle + 90.0f);
			StopGroup(9);
			StopGroup(10);
		}
    }

	private void EmitGroupAtAngle(int groupID, float angle)
	{
		if (DirectionnalGroup == null || groupID >= DirectionnalGroup.Length || DirectionnalGroup[groupID] == null)
			return ;
		
		DirectionnalGroup[groupID].SetActive(true);
		if (groupID < 8) // Rotate the group so the local position & speed are correct for child GO
			DirectionnalGroup[groupID].transform.localEulerAngles = new Vector3(0, 0, angle);
		else if (groupID <= 9 && _indexTable[groupID] != null) // Rotate particles for layer 8 & 9
		{
			for (int i = 0; i < _indexTable[groupID].Length; i++)
				if (_indexTable[groupID][i] >= 0)
					_cachedParticle[_indexTable[groupID][i]].startRotation = (Mathf.Deg2Rad * angle);
		}
		
		if (_indexTable[groupID] != null)
			for (int i = 0; i < _indexTable[groupID].Length; i++)
				if (_indexTable[groupID][i] >= 0)
					_cachedParticle[_indexTable[groupID][i]].Play();
	}
	
	private void StopGroup(int groupID)
	{
		if (DirectionnalGroup == null || groupID >= DirectionnalGroup.Length || DirectionnalGroup[groupID] == null)
			return ;
		
		if (_indexTable[groupID] != null)
			for (int i = 0; i < _indexTable[groupID].Length; i++)
				if (_indexTable[groupID][i] >= 0)
					_cachedParticle[_indexTable[groupID][i]].Stop();
		
		DirectionnalGroup[groupID].SetActive(false);
	}
	
	private void PlaySound(string sound, bool looping = false)
	{
		if ( SingletonMonoBehaviour<AudioController>.DoesInstanceExist() &&
			!string.IsNullOrEmpty(sound) )
		{
			AudioObject oneShootSound = AudioController.Play( sound, _cachedTransform );
			if (looping)
			{
				// Only one loop is kept; a new looping sound destroys the previous one.
				ClearLoopingSound();
				loopingSound = oneShootSound;
			}
		}
	}

	private void ClearLoopingSound()
	{
		if (loopingSound != null)
		{
			loopingSound.DestroyAudioObject();
			loopingSound = null;
		}
	}
}
