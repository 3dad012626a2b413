/*
 * Runs pooled tk2dSprite particles that copy a host sprite and play effects chosen by a bitmask:
 * streams along up to eight directions, a timed explosion burst and a timed bubble pop.
 * GetBoovVFXManager builds the pool under the host sprite and seeds the random state.
 * GenerateEffect and SetNewAdditiveEffect both pass through TransitionToEffect, which normalizes
 * bits, assigns pool slots, plays sounds and reparents. Update advances time, syncs the host's
 * frame and rotation, and calls UpdateAllVFX while any bit is set. Explosion and BubblePop clear
 * their own bits when their time runs out, and the end callback fires once the mask reaches zero.
 */
using UnityEngine;

public class BoovVFX : MonoBehaviour {
	private const float TweakerDirectionnalScaleTime = 1f;
	private const float TweakerDirectionnalScaleStart = 0.22f;
	private const float TweakerDirectionnalScaleEnd   = 0.02f;
	private const float TweakerDirectionnalBigScale = 0.2f;
	private const float TweakerDirectionnalBigPulseScale = 0.3f;
	private const float TweakerDirectionnalBigDist   = 1f;
	private const float TweakerDirectionnalBigSpeed = 1.5f;
	private const float TweakerDirectionnalMovementTime = 1f;
	private const float TweakerDirectionnalMovementDistance = 120f;
	private const float TweakerDirectionnalMovementStartDistance = 45f;

	private const float TweakerExplosionTime = 1f;
	private const float TweakerExplosionDistanceMin   = 250f;
	private const float TweakerExplosionDistanceMax   = 750f;
	private const float TweakerExplosionScaleMin = 0.05f;
	private const float TweakerExplosionScaleMax = 0.35f;
	private const float TweakerExplosionSideDist = 25f;

	private const float TweakerPopTime = 1.1f;
	private const float TweakerPopScale = 0.25f;
	private const float TweakerPopMinDist = 25f;
	private const float TweakerPopMaxDist = 80f;
	private const float TweakerPopRotationAngle = -250f;
	private const float TweakerPopVerticalMoveDist = 25f;
	private const float TweakerPopDelayRatio = 0.3f;

	/// <summary>
	/// Pool slots 0 to 39 serve directional and explosion particles, and slots 40 to 45 hold
	/// bubble-pop sprites. MaxParticlePerDir counts the trailing stream particles that follow the
	/// large one in slot 0 of each direction.
	/// </summary>
	private const int MaxParticle = 40;
	private const int MaxPerDirectionParticle = 12;
	private const int MaxParticlePerDir = 5;
	private const int MaxDeathParticle = 6;

	/// <summary>
	/// Bits 16 to 23 are the eight directions, clockwise from up. After the mask is shifted right
	/// by 16, bit i is drawn at i*45 degrees, so R (bit 2) lies at 90 degrees along +x. The Effect_
	/// values add Directionnal bit 26 to a set of directions, and Effect_Bomb also sets MultiBomb
	/// bit 28, which scatters particles at seeded random angles instead of along lines.
	/// </summary>
	public enum VFX
	{
		None          = 0,
		Explosion     = 1 <<  4,
		BubblePop	  = 1 <<  5,

		//Do not change values for these please
		Effect_Horizontal			= (1 << 26) + (1 << 22) + (1 << 18),//stripes left/right
		Effect_SuperHorizontal		= (1 << 26) + (1 << 23) + (1 << 22) + (1 << 21) + (1 << 19) + (1 << 18) + (1 << 17),

		Effect_Vertical				= (1 << 26) + (1 << 20) + (1 << 16),//stripes up/down
		Effect_SuperVertical		= (1 << 26) + (1 << 23) + (1 << 21) + (1 << 20) + (1 << 19) + (1 << 17) + (1 << 16),

		Effect_Cross				= (1 << 26) + (1 << 22) + (1 << 20) + (1 << 18) + (1 << 16),

		Effect_X					= (1 << 26) + (1 << 23) + (1 << 21) + (1 << 19) + (1 << 17),

		Effect_Bomb					= (1 << 26) + (1 << 28) + (1 << 23) + (1 << 22) + (1 << 21) + (1 << 20) + (1 << 19) + (1 << 18) + (1 << 17) + (1 << 16),
		Effect_All					= (1 << 26) + (1 << 23) + (1 << 22) + (1 << 21) + (1 << 20) + (1 << 19) + (1 << 18) + (1 << 17) + (1 << 16),

		U			   = 1 << 16,
		UR             = 1 << 17,
		R              = 1 << 18,
		DR             = 1 << 19,
		D              = 1 << 20,
		DL             = 1 << 21,
		L              = 1 << 22,
		UL             = 1 << 23,
		Directionnal   = 1 << 26,
		AnyDirection   = U | UR | R | DR | D | DL | L | UL,

		MultiBomb      = 1 << 28,
	};

	private tk2dSprite _boovSprite;
	private Transform _boovSpriteTr;

	/// <summary>
	/// Parent used while bubbles play, so they stay where they spawned; when none is given it falls
	/// back to the host sprite's transform.
	/// </summary>
	private Transform _parentDisconected;
	private Transform _cachedTR;
	/// <summary>
	/// No real sprite id is -1 and no z angle read back is 9999, so the first Update copies both.
	/// </summary>
	private int _lastSpriteID = -1;
	private float _lastRot = 9999f;
	private tk2dSprite[] _spritePool;
	private Transform[] _transformPool;
	/// <summary>
	/// One bit per pool slot, set while the slot is handed out and its GameObject is active; the 46
	/// slots fit in 64 bits.
	/// </summary>
	private ulong _usedSpriteInPool;
	/// <summary>
	/// Seconds since the pool was built, or since the last explosion or bubble-pop start; all
	/// effect motion is computed from this value, not from per-frame steps.
	/// </summary>
	private float _deltaTimeCurrent;
	private System.Action _onEffectEnded;
	private bool _isDisconnected;
	private int _currentEffect;
	/// <summary>
	/// Seeds restart from these values on every frame, so each particle draws the same random
	/// angle, size and distance each time and its motion stays smooth.
	/// </summary>
	private uint _explosionSeed;
	private uint _bubblePopSeed;

	public static BoovVFX GetBoovVFXManager(tk2dSprite slaveSprite, Transform baseDisconectedParent)
	{
		return GeneratePool(slaveSprite, baseDisconectedParent);
	}

	/// <summary>
	/// Must run after GeneratePool fills the pools. Every direction row gets
	/// MaxPerDirectionParticle entries set to -1, which the update loops read as the end of that
	/// direction's particles.
	/// </summary>
	void Init()
	{
		_cachedTR = transform;
		_deltaTimeCurrent = 0f;
		DirectionParticleArray = new int[8][];
		for(int i = 0 ; i < DirectionParticleArray.Length ; i ++)
		{
			DirectionParticleArray[i] = new int[MaxPerDirectionParticle];
			for(int j = 0 ; j < DirectionParticleArray[i].Length ; j ++)
			{
				DirectionParticleArray[i][j] = -1;
			}
		}
		_explosionSeed = (uint)Random.Range(int.MinValue+1, int.MaxValue-1);
		_bubblePopSeed = (uint)Random.Range(int.MinValue+1, int.MaxValue-1);
	}
	
	/// <summary>
	/// Row i holds pool slot indices for direction bit i; entries from the first -1 onward are
	/// unused.
	/// </summary>
	private int[][] DirectionParticleArray;

	void Update () {
		_deltaTimeCurrent += Time.deltaTime;

		// Keeps the 40 effect sprites on the host's current frame; bubble slots keep their own
		// BubblePop sprite.
		if(_lastSpriteID != _boovSprite.spriteId)
		{
			_lastSpriteID = _boovSprite.spriteId;
			for(int i = 0 ; i < MaxParticle ; i ++)
			{
				_spritePool[i].SetSprite(_boovSprite.Collection, _lastSpriteID);
			}
		}
		// Turning the pool by the negative of the host's z angle cancels the host's own rotation
		// for the particle layout.
		if(_lastRot != _boovSpriteTr.localEulerAngles.z)
		{
			_lastRot = _boovSpriteTr.localEulerAngles.z;
			_cachedTR.localEulerAngles = new Vector3(0, 0, -_lastRot);
		}
		if(IsEffectRunning())
		{
			UpdateAllVFX();
		}
	}
	
	/// <summary>
	/// Replaces the whole mask and leaves the stored end callback as it is.
	/// </summary>
	public	void	GenerateEffect(int effectToGenerate) {
		TransitionToEffect(effectToGenerate);
	}
	/// <summary>
	/// Sets the new additive effect. If setEffect = false the bits of EffectMask are removed from the current effect instead.
	/// </summary>
	/// <param name="setEffect">If set to <c>true</c> [set effect].</param>
	/// <param name="onEffectEnded">On effect ended.</param>
	public	void	SetNewAdditiveEffect(int EffectMask, bool setEffect = true, System.Action onEffectEnded = null)
	{
		// A zero mask returns before the callback is replaced. With setEffect false the bits are
		// cleared: current Directionnal|U|R with mask U gives Directionnal|R, which rebuilds the
		// streams for R only.
		if(EffectMask == 0)
			return;
		_onEffectEnded = onEffectEnded;
		if(setEffect)
			TransitionToEffect(_currentEffect | EffectMask);
		else
			TransitionToEffect(_currentEffect & (~EffectMask));
	}
	
	public	bool	IsEffectRunning() {
		return _currentEffect != 0;
	}

	/// <summary>
	/// Normalizes the requested mask, frees and reassigns pool slots when the directional content
	/// changes, starts sounds and timers, then stores the mask and positions particles at once.
	/// </summary>
	private void TransitionToEffect(int NewEffect)
	{
		if(NewEffect == _currentEffect)
			return;
		// Three rules apply in order. Without direction bits, Directionnal and Explosion drop.
		// Explosion wins over Directionnal. Without either of those two, direction and MultiBomb
		// bits drop. Example: Effect_Bomb plus Explosion keeps all eight directions and MultiBomb
		// but loses bit 26.
		NewEffect = ((NewEffect & (int)VFX.AnyDirection) != 0)?NewEffect:NewEffect&(~((int)VFX.Directionnal | (int)VFX.Explosion));
		NewEffect = ((NewEffect & (int)VFX.Explosion) == 0)?NewEffect:NewEffect&(~(int)VFX.Directionnal);
		NewEffect = ((NewEffect & ((int)VFX.Directionnal | (int)VFX.Explosion)) != 0)?NewEffect:NewEffect&(~((int)VFX.AnyDirection | (int)VFX.MultiBomb));
		bool NewDir = (NewEffect & (int)VFX.AnyDirection) != (_currentEffect & (int)VFX.AnyDirection);
		int NewDirField = (NewEffect & (int)VFX.AnyDirection)>>16;
		bool regenDir = false;
		// Counts active directions so the MaxParticle slots can be split among them.
		int bitCounter = 0;
		for(int i = 0 ; i < 8 ; i ++)
		{
			bitCounter += ((NewDirField & (1 << (i%32)))!=0)?1:0;
		}
		//new dir or reset directionnal
		if((((NewEffect & (int)VFX.Directionnal) == 0 && ((_currentEffect & (int)VFX.Directionnal) != 0)) //no dir on new && dir on old
		    || ((NewEffect & (int)VFX.Explosion) == 0 && ((_currentEffect & (int)VFX.Explosion) != 0))//no bomb on new && bomb on old
		    || NewDir))//new dir
		{
			// Losing Directionnal or Explosion, or any change in direction bits, frees all
			// directional slots. Going from Directionnal to Explosion with the same directions
			// therefore rebuilds the slots with the explosion's larger count per direction.
			ClearAllDirectionnalArray();
			regenDir = true;
			AudioController.Stop("sfx_boovline_start_add");
			AudioController.Stop("sfx_boovbomb_start");
		}
		//remove bubblePop
		if((NewEffect & (int)VFX.BubblePop) == 0 && (_currentEffect & (int)VFX.BubblePop) != 0)
		{
			// Releases all six bubble slots when BubblePop is removed.
			for(int i = MaxParticle ; i < MaxParticle+MaxDeathParticle ; i ++)
			{
				ReleaseInstance(i);
			}
		}
		//start dir
		if((NewEffect & (int)VFX.Directionnal) != 0)
		{
			if(regenDir)
			{
				// Each direction holds the large slot-0 particle plus five trailing ones, hence
				// the cap of six. Eight directions get 40/8 = 5 each; one direction gets 40,
				// capped to 6.
				int nbParticlePerDir = MaxParticle/bitCounter;
				if(nbParticlePerDir > MaxParticlePerDir+1)
					nbParticlePerDir = MaxParticlePerDir+1;
				for(int i = 0 ; i < 8 ; i ++)
				{
					if((NewDirField &(1 << i)) != 0)
					{
						for(int j = 0 ; j < nbParticlePerDir ; j ++)
						{
							// GetFreeInstance returns -1 once the 40 slots run out, and the update
							// loops stop at that entry.
							DirectionParticleArray[i][j] = GetFreeInstance(0);
						}
					}
				}
				// Directional streams are drawn while attached to the host.
				Reconnect();
				AudioController.Play("sfx_boovline_start_add");
				AudioController.Play("sfx_boovbomb_start");
			}
		}
		//start boom
		if((NewEffect & (int)VFX.Explosion) != 0)
		{
			if(regenDir)
			{
				// Explosions allow up to 12 per direction: one direction gets 12, three get 40/3 =
				// 13 capped to 12, and eight get 5.
				int nbParticlePerDir = MaxParticle/bitCounter;
				nbParticlePerDir  = nbParticlePerDir <= MaxPerDirectionParticle ? nbParticlePerDir : MaxPerDirectionParticle;
				for(int i = 0 ; i < 8 ; i ++)
				{
					if((NewDirField &(1 << i)) != 0)
					{
						for(int j = 0 ; j < nbParticlePerDir ; j ++)
						{
							DirectionParticleArray[i][j] = GetFreeInstance(0);
						}
					}
				}
				AudioController.Play("sfx_boovbomb_explode");
				// Restarts the clock so the one-second explosion in UpdateAllVFX is timed from
				// zero.
				_deltaTimeCurrent = 0;
			}
		}
		//start pop
		if((NewEffect & (int)VFX.BubblePop) != 0 && (_currentEffect & (int)VFX.BubblePop) == 0)
		{

			// Claims all six bubble slots only when BubblePop turns on, not when it was already
			// set.
			for(int i = MaxParticle ; i < MaxParticle+MaxDeathParticle ; i ++)
			{
				GetFreeInstance(1);
			}
			AudioController.Play("sfx_balloon_inflate");
			AudioController.Play("sfx_floomp_spawn");
			// Zero time lets UpdateAllVFX give each bubble its random alpha during this same call.
			_deltaTimeCurrent = 0;
			// Reconnect runs first because Disconnect does nothing when already detached. The pool
			// is therefore always moved to the host's current position before it is detached.
			Reconnect();
			Disconnect();
		}
		//deactivate effect
		if(NewEffect == 0 && _currentEffect != 0)
		{
			// The end callback runs at most once and is then cleared.
			Reconnect();
			if(_onEffectEnded != null)
			{
				_onEffectEnded();
				_onEffectEnded = null;
			}
		}
		// Stored before UpdateAllVFX, so new particles are placed in this call rather than on the
		// next Update.
		_currentEffect = NewEffect;
		UpdateAllVFX();
	}




	/// <summary>
	/// Positions every active particle from _deltaTimeCurrent alone. Seeds reload on each call, so
	/// random choices repeat identically from frame to frame.
	/// </summary>
	private void UpdateAllVFX()
	{
		if((_currentEffect & (int)VFX.Directionnal) != 0)
		{
			float totalScaleTime = TweakerDirectionnalScaleTime;
			float totalMovementTime = TweakerDirectionnalMovementTime;
			float firstParticleOffet = TweakerDirectionnalBigScale;
			float mainParticleScale = TweakerDirectionnalBigScale;
			bool random = ((_currentEffect & (int)VFX.MultiBomb) != 0)?true:false;
			uint seedLoc = _explosionSeed;
			// Two phases half a cycle apart; odd and even directions use opposite phases, so
			// neighbouring large particles pulse in turn.
			float deltaBigTime1 = (_deltaTimeCurrent%totalScaleTime)/totalScaleTime;
			float deltaBigTime2 = ((_deltaTimeCurrent+totalScaleTime/2f)%totalScaleTime)/totalScaleTime;
			float sinPart1 = Mathf.Sin(deltaBigTime1*360*Mathf.Deg2Rad);
			float sinPart2 = Mathf.Sin(deltaBigTime2*360*Mathf.Deg2Rad);
			float deltaMoveTime1 = (((_deltaTimeCurrent*TweakerDirectionnalBigSpeed)%totalMovementTime))/totalMovementTime;
			float deltaMoveTime2 = (((_deltaTimeCurrent*TweakerDirectionnalBigSpeed)+totalMovementTime/2f)%totalMovementTime)/totalMovementTime;

			int localDir = _currentEffect>>16;
			for(int i = 0 ; i < 8 ; i ++)
			{
				if((localDir & (1 << i)) == 0)
					continue;
				int particle = DirectionParticleArray[i][0];
				float angleRad = Mathf.Deg2Rad*(((float)i)*TweakerDirectionnalMovementStartDistance);
				float sin = Mathf.Sin(angleRad);
				float cos = Mathf.Cos(angleRad);
				if(particle != -1)//the 0 particule is the biggest particle
				{
					// Half a sine over each movement cycle raises the scale from 0.2 to 0.3 and
					// back, while the distance wobbles 1 unit around 45.
					float bigPulse = Mathf.Sin(((i&1)==1?deltaMoveTime1:deltaMoveTime2)*180*Mathf.Deg2Rad);
					float bigScale = (TweakerDirectionnalBigPulseScale-mainParticleScale)*bigPulse+mainParticleScale;
					float currentDist = TweakerDirectionnalMovementStartDistance+TweakerDirectionnalBigDist*((i&1)==1?sinPart1:sinPart2);
					_transformPool[particle].localScale = new Vector3(bigScale,bigScale,1.1234568f);
					_transformPool[particle].localPosition = new Vector3(currentDist*sin,currentDist*cos,0.1f);
				}
				for(int ii = 1 ; ii <= MaxParticlePerDir ; ii ++)
				{
					particle = DirectionParticleArray[i][ii];
					if(particle == -1)
						break;
					// Each trailing particle is offset by 0.2 s per index. At time 0.5 with ii = 1
					// the ratio is 0.7, the scale is 0.22 - 0.2*0.7 = 0.08 and the distance is 45
					// + 120*0.7 = 129. Particles shrink as they move out from 45 to 165.
					float scaleRatio = (_deltaTimeCurrent+firstParticleOffet*ii)%totalScaleTime;
					float currentScale = (TweakerDirectionnalScaleEnd-TweakerDirectionnalScaleStart)*(scaleRatio)+TweakerDirectionnalScaleStart;
					currentScale = currentScale < 0.001f ? 0.001f : currentScale;
					float moveRatio = (_deltaTimeCurrent+firstParticleOffet*ii)%totalMovementTime;
					float currentDist = TweakerDirectionnalMovementDistance*(moveRatio)+TweakerDirectionnalMovementStartDistance;
					// With MultiBomb each trailing particle takes a seeded angle and starts from
					// the centre instead of 45 units out.
					if(random)
					{
						angleRad = Mathf.Deg2Rad*GetRandomRationFromSeed(seedLoc, out seedLoc)*360;
						sin = Mathf.Sin(angleRad);
						cos = Mathf.Cos(angleRad);
						currentDist-=TweakerDirectionnalMovementStartDistance;
					}

					_transformPool[particle].localScale = new Vector3(currentScale,currentScale,1.1234568f);
					_transformPool[particle].localPosition = new Vector3(currentDist*sin,currentDist*cos,TweakerDirectionnalBigScale);
				}
			}
		}
		if((_currentEffect & (int)VFX.Explosion) != 0)
		{
			// After one second the Explosion bit clears itself, passing along the stored callback
			// so the call keeps it.
			if(_deltaTimeCurrent >= TweakerExplosionTime)
			{
				SetNewAdditiveEffect((int)VFX.Explosion, false, _onEffectEnded);
				return;
			}
			bool random = ((_currentEffect & (int)VFX.MultiBomb) != 0) ? true : false;
			bool allDirs = ((_currentEffect & (int)VFX.AnyDirection) == (int)VFX.AnyDirection)?true:false; 
			// MultiBomb cuts sizes to 70% and distances to 0.2 of normal, and draws angles from a
			// separate seed chain.
			float offsetScale = random?TweakerDirectionnalBigScale:1f;
			float globalRatioScale = random?0.7f:1f;
			uint seedLoc = _explosionSeed;
			uint seedRand = _explosionSeed;
			float currentLineRatio = 1f;
			int localDir = _currentEffect>>16;
			for(int i = 0 ; i < 8 ; i ++)
			{
				if((localDir & (1 << i)) == 0)
					continue;
				float anDeg = ((float)i)*TweakerDirectionnalMovementStartDistance;
				float angleRad = Mathf.Deg2Rad*anDeg;
				
				float sin = Mathf.Sin(angleRad);
				float cos = Mathf.Cos(angleRad);

				float moveDeg = (90+anDeg);
				float moveSin = Mathf.Sin(Mathf.Deg2Rad*moveDeg);
				float moveCos = Mathf.Cos(Mathf.Deg2Rad*moveDeg);
				// With all eight directions the sideways jitter is turned off.
				if(allDirs)
				{
					moveSin = moveCos = 0;
				}

				// Rotates the chained seed by the direction index so each direction draws a
				// different sequence. For i = 0 the uint shift by 32 is masked to 0, so the seed
				// is unchanged.
				seedLoc = seedLoc << i | seedLoc >> (32-i);
				// Ease-out: the distance ratio is 1 - (1 - t)^2, so t = 0.5 gives 0.75.
				float currentDist = _deltaTimeCurrent * currentLineRatio;
				currentDist = 1-currentDist;
				currentDist*= currentDist;
				currentDist = 1-currentDist;

				// Scale fades linearly over the last fifth of travel: a ratio of 0.9 gives 1 -
				// 0.1*5 = 0.5, and 1.0 gives 0.
				float globalRatio = currentDist > 0.8 ? 1-(currentDist-0.8f)*5:1;
				globalRatio *= globalRatioScale;
				for(int ii = 0 ; ii < DirectionParticleArray[i].Length ; ii ++)
				{
					int particle = DirectionParticleArray[i][ii];
					if(particle == -1)
						break;
					// Each particle draws a size from 0.05 to 0.35, a distance from 250 to 750
					// scaled by travel, and a sideways shift of -25 to 25 at right angles to its
					// line.
					float currentScale = ((TweakerExplosionScaleMax-TweakerExplosionScaleMin)*GetRandomRationFromSeed(seedLoc, out seedLoc)+TweakerExplosionScaleMin)*globalRatio;
					float currentExplosionDist = ((TweakerExplosionDistanceMax-TweakerExplosionDistanceMin)*GetRandomRationFromSeed(seedLoc, out seedLoc)+TweakerExplosionDistanceMin)*currentDist*offsetScale;
					float sideAmount = GetRandomRationFromSeed(seedLoc, out seedLoc)*(TweakerExplosionSideDist+TweakerExplosionSideDist)-TweakerExplosionSideDist;
					if(random)
					{
						angleRad = Mathf.Deg2Rad*GetRandomRationFromSeed(seedRand, out seedRand)*360;
						sin = Mathf.Sin(angleRad);
						cos = Mathf.Cos(angleRad);
					}
					_transformPool[particle].localPosition = new Vector3(currentExplosionDist*sin+sideAmount*moveSin, currentExplosionDist*cos+sideAmount*moveCos, TweakerDirectionnalBigScale);
					_transformPool[particle].localScale = new Vector3(currentScale, currentScale, 1.1234568f);
				}

			}
		}
		if((_currentEffect & (int)VFX.BubblePop) != 0)
		{
			// The pop lasts 1.1 s plus up to 0.33 s of random start delay, about 1.43 s in all,
			// and then clears its bit.
			if(_deltaTimeCurrent > TweakerPopTime+TweakerPopTime*TweakerPopDelayRatio)
			{
				SetNewAdditiveEffect((int)VFX.BubblePop, false, _onEffectEnded);
				return;
			}
			uint seedLoc = _bubblePopSeed;
			// Bit i of this shifted mask is bubble slot 40 + i.
			ulong usedPool = (_usedSpriteInPool>>MaxParticle);
			float TweakerPopTime_inverssed = 1f/TweakerPopTime;
			for(int i = 0 ; i < MaxDeathParticle ; i ++)
			{
				if((usedPool & ((ulong)1 << i)) == 0)
					continue;
				int particle = i+MaxParticle;
				float randomAlpha = GetRandomRationFromSeed(seedLoc, out seedLoc);
				// Alpha is set only at exactly zero time, which the start call in
				// TransitionToEffect supplies. The draw still runs on every frame to keep the seed
				// chain aligned.
				if(_deltaTimeCurrent == 0)
				{
					float randomA =  randomAlpha*0.5f+0.45f;
					_spritePool[particle].color = new Color(1,1,1,randomA);
				}
				float randomTime = TweakerPopDelayRatio*GetRandomRationFromSeed(seedLoc, out seedLoc);
				// A hidden bubble advances the seed by four steps, the same as the four draws in
				// the visible branch. Later bubbles therefore get the same values whichever branch
				// ran.
				if(_deltaTimeCurrent < randomTime || _deltaTimeCurrent > randomTime+TweakerPopTime)
				{
					_transformPool[particle].localScale = new Vector3(0,0,1.1234568f);
					GetRandomRationFromSeed(seedLoc, out seedLoc, 4);
				}
				else
				{
					float currentAnimDelta = _deltaTimeCurrent-randomTime;
					float normalTC = currentAnimDelta*TweakerPopTime_inverssed;
					bool scaleUpPhase = currentAnimDelta > TweakerPopTime*0.75f;
					// Cubing the normalized time makes the upward drift of up to 25 units speed up
					// as it goes.
					float currentPopRatio = normalTC*normalTC*normalTC;
					//use seedLoc to get rand dir for pop
					float popAngleRad = Mathf.Deg2Rad*GetRandomRationFromSeed(seedLoc, out seedLoc)*360;
					float popSin = Mathf.Sin(popAngleRad);
					float popCos = Mathf.Cos(popAngleRad);

					//use seedLoc to get rand rotation
					float currentAngleShiftFromSeed = GetRandomRationFromSeed(seedLoc, out seedLoc)*360;
					float currentAngle = currentAngleShiftFromSeed+TweakerPopRotationAngle*TweakerPopTime_inverssed*currentAnimDelta;
					//use seedLoc to get rand move dist
					float currentMoveDist = (TweakerPopMaxDist-TweakerPopMinDist)*GetRandomRationFromSeed(seedLoc, out seedLoc);
					//use seedLoc to get rand origin scale
					float minimumBubbleSize = 0.125f;
					float currentOriginScale = TweakerPopScale*GetRandomRationFromSeed(seedLoc, out seedLoc)+minimumBubbleSize;
					//scale
					float currentScale = currentOriginScale*(scaleUpPhase ? (1 -(currentAnimDelta*TweakerPopTime_inverssed))*4 : 1f);

					_transformPool[particle].localPosition = new Vector3(currentMoveDist*popSin, currentMoveDist*popCos+TweakerPopVerticalMoveDist*currentPopRatio, -0.1f);
					_transformPool[particle].localEulerAngles = new Vector3(0,0,currentAngle);
					_transformPool[particle].localScale = new Vector3(currentScale,currentScale,1.1234568f);
				}
			}
		}
	}

	/// <summary>
	/// Returns the seed's low ten bits divided by 1024, a value in [0, 1023/1024], and rotates the
	/// seed left by 3*shiftNB bits. Low bits of 512 give 0.5. Because 3 and 32 share no factor,
	/// single steps repeat after 32 draws.
	/// </summary>
	private static float GetRandomRationFromSeed(uint inSeed, out uint outSeed, int shiftNB = 1)
	{
		int move = 3*shiftNB % 32;
		outSeed = (inSeed << move)|(inSeed >> (32 - move));
		return (float)(inSeed & 1023u)/1024f;
	}



	/// <summary>
	/// Builds the pool under the host sprite with an identity local transform; every slot starts
	/// inactive until GetFreeInstance activates it.
	/// </summary>
	private static BoovVFX GeneratePool(tk2dSprite slaveSprite, Transform baseDisconectedParent)
	{
		GameObject gameobjectLoc = new GameObject();
		BoovVFX managerLoc = gameobjectLoc.AddComponent<BoovVFX>();
		managerLoc._boovSprite = slaveSprite;
		managerLoc._boovSpriteTr = slaveSprite.transform;
		managerLoc._parentDisconected = baseDisconectedParent != null ? baseDisconectedParent : managerLoc._boovSpriteTr;
		Transform trLoc;
		trLoc = gameobjectLoc.transform;
		trLoc.name = "Particle Pool";
		trLoc.parent = slaveSprite.transform;
		trLoc.localPosition = Vector3.zero;
		trLoc.localRotation = Quaternion.identity;
		trLoc.localScale = Vector3.one;
		Transform poolParent = trLoc;
		
		//alloc 1 gameobject per object
		managerLoc._spritePool = new tk2dSprite[MaxParticle+MaxDeathParticle];
		managerLoc._transformPool = new Transform[MaxParticle+MaxDeathParticle];
		for(int ii = 0 ; ii < MaxParticle+MaxDeathParticle ; ii ++)
		{
			gameobjectLoc = new GameObject();
			trLoc = gameobjectLoc.transform;
			managerLoc._transformPool[ii] = trLoc;
			trLoc.parent = poolParent;
			trLoc.localPosition = Vector3.zero;
			trLoc.localRotation = Quaternion.identity;
			trLoc.localScale = Vector3.one;
			managerLoc._spritePool[ii] = gameobjectLoc.AddComponent<tk2dSprite>();
			managerLoc._spritePool[ii].scale = Vector3.one;
			if(ii < MaxParticle)
			{
				managerLoc._spritePool[ii].SetSprite(slaveSprite.Collection, slaveSprite.spriteId);
				trLoc.name = "Particle"+ii;
			}
			else
			{
				// Bubble slots look up the sprite named "BubblePop" in the host's collection.
				managerLoc._spritePool[ii].SetSprite(slaveSprite.Collection, slaveSprite.GetSpriteIdByName("BubblePop"));
				trLoc.name = "BubblePop"+(ii - MaxParticle);
			}
			
			gameobjectLoc.SetActive(false);
		}
		
		//pool generated
		managerLoc.Init();
		return managerLoc;
	}

	//=======================================[======================================
	//
	//
	//	Disconect/reconnect FUNCTIONS
	//
	//
	//================================================================================
	private void ClearAllDirectionnalArray()
	{
		for(int i = 0 ; i < DirectionParticleArray.Length ; i ++)
		{
			for(int j = 0 ; j < DirectionParticleArray[i].Length ; j ++)
			{
				ReleaseInstance(DirectionParticleArray[i][j]);
				DirectionParticleArray[i][j] = -1;
			}
		}
	}
	/// <summary>
	/// Moves the pool under the detached parent at the host's world position, so the particles stop
	/// following the host.
	/// </summary>
	private void Disconnect()
	{
		if(_isDisconnected)
			return;
		_cachedTR.parent = _parentDisconected;
		_cachedTR.position = _boovSpriteTr.position;
		_cachedTR.localRotation = Quaternion.identity;
		_cachedTR.localScale = Vector3.one;
		_isDisconnected = true;
	}
	private void Reconnect()
	{
		if(!_isDisconnected)
			return;
		_cachedTR.parent = _boovSpriteTr;
		_cachedTR.localPosition = Vector3.zero;
		_cachedTR.localRotation = Quaternion.identity;
		_cachedTR.localScale = Vector3.one;
		_isDisconnected = false;
	}


	//=======================================[======================================
	//
	//
	//	POOL FUNCTIONS
	//
	//
	//================================================================================
	
	//===================[====================
	// Function :  GetFreeInstance( )
	// --------------------------------
	// Return free instance in pool
	//===========================================================================
	private int GetFreeInstance(int category = 0)
	{
		if(_usedSpriteInPool == ulong.MaxValue)//catch the error as it will return true for all the pool if no more space
			return -1;
		int min = 0;
		int max = MaxParticle;
		// Category 1 searches bubble slots 40 to 45, and any other value searches slots 0 to 39.
		// The first free slot is marked used and activated; -1 means the range is full.
		if(category == 1)
		{
			min = MaxParticle;
			max = MaxParticle+MaxDeathParticle;
		}
		for(int i = min ; i < max ; i ++)
		{
			if((_usedSpriteInPool & ((ulong)1 << i)) == 0)
			{
				_usedSpriteInPool |= ((ulong)1 << i); 
				_spritePool[i].gameObject.SetActive(true);
				return i;
			}
		}
		return -1;
	}

	//===================[====================
	// Function :  ReleaseInstance( )
	// --------------------------------
	// Release instance in pool (make it free)
	//===========================================================================
	private void ReleaseInstance(int index)
	{
		// Negative indices, the -1 that marks empty row entries, are ignored, so rows holding -1
		// can be released without effect.
		if(index < 0)
			return;
		_usedSpriteInPool &= ~((ulong)1 << index);	
		_spritePool[index].gameObject.SetActive(false);
	}
}
