/*
 * A bomb piece with a detonation counter that counts down to an explosion. DetonationCounter holds
 * the real value and _shownDetonationCounter the value on screen. Update snaps the display down at
 * once but raises it one step per interval, and shakes the bomb harder as the counter falls.
 * Decrement raises the static OnBombExplosion event at zero, and Detonate pushes nearby pieces
 * away and recycles the bomb. OnLevelNewTurn swaps the bomb for a plain Boov when a power is
 * queued.
 */
using UnityEngine;

public class Bomb : Boov
{
	public delegate void BombCleared(Bomb bomb);
	
	public delegate void BombExplosion();

	public int DetonationCounter;
	public bool RandomColor;
	public GameObject Counter;
	public GameObject ToShake;
	public ParticleSystem ShakeVFX;
	public tk2dSprite CounterSprite;
	
	private tk2dTextMesh _counterTextMesh;

	private Transform _toShakeTransform;
	/// <summary>
	/// Lags behind DetonationCounter only when the counter rises, so increases are animated step by
	/// step.
	/// </summary>
	private int _shownDetonationCounter;

	private float _timeSinceLastIncrement;
	
	
	public static event BombExplosion OnBombExplosion;
	
	public static event BombCleared OnBombCleared;

	/// <summary>
	/// Gives OnBombCleared a no-op handler so the event starts non-null.
	/// </summary>
	static Bomb()
	{
		if (Bomb.OnBombCleared == null)
		{
			Bomb.OnBombCleared = new Bomb.BombCleared((Bomb _) => {});
		}
	}

	protected override void Awake()
	{
		base.Awake();
		if (this.RandomColor && LevelManager.Instance != null)
		{
			// Picks among the level's first DifferentBoovTypeCount colours.
			int randomIndex = UnityEngine.Random.Range(0, LevelManager.Instance.Level.DifferentBoovTypeCount);
			
			Color = LevelManager.Instance.Level.GetColors()[randomIndex];
		}
		// Keeps x and y but sets the bomb's depth to 200.
		this._cachedTransform.position = new Vector3(
			this._cachedTransform.position.x,
			this._cachedTransform.position.y,
			200f);
		this._counterTextMesh = this._cachedGameObject.GetComponentInChildren<tk2dTextMesh>();
		this._shownDetonationCounter = this.DetonationCounter;
		this._counterTextMesh.text = this._shownDetonationCounter.ToString();
		this._counterTextMesh.Commit();
		this._toShakeTransform = this.ToShake.transform;
	}
	
	public void SetInitialDetonationCounter(int value)
	{
		this._shownDetonationCounter = (this.DetonationCounter = value);
		this._timeSinceLastIncrement = 0f;
		this.UpdateDetonationCounter();
	}

	protected override void Update()
	{
		base.Update();
		if (this.IsBomb() && Application.isPlaying && Time.timeScale > 0f)
		{
			float shakeIntensity = this.GetShakeIntensity();
			if (shakeIntensity > 0f)
			{
				// Jitters the child inside a circle whose radius is the intensity, for example up
				// to 4 units when the counter is 1.
				this._toShakeTransform.localPosition = Random.insideUnitCircle * shakeIntensity;
			}
		}
		// When the value drops, the display matches it at once.
		if (this._shownDetonationCounter > this.DetonationCounter)
		{
			this._shownDetonationCounter = this.DetonationCounter;
			this.UpdateDetonationCounter();
		}
		else if (this._shownDetonationCounter < this.DetonationCounter)
		{
			this._timeSinceLastIncrement += Time.deltaTime;
			// When the value rises, the display climbs one step each IncrementFrequency seconds,
			// playing a sound per step.
			if (this._timeSinceLastIncrement >= GameHUD.Instance.MoveCounter.IncrementFrequency)
			{
				this._timeSinceLastIncrement = 0f;
				
				this._shownDetonationCounter++;
				this.UpdateDetonationCounter();
				AudioController.Play("sfx_bomb_change");
			}
		}
	}

	private float GetShakeIntensity()
	{
		// Hiding the counter on Foomp stops the shaking. Counters above 3 or below 0 give no
		// shake.
		if (this.Counter.activeSelf)
		{
			if (this.DetonationCounter == 3)
			{
				return 0.5f;
			}
			if (this.DetonationCounter == 2)
			{
				return 1.5f;
			}
			if (this.DetonationCounter == 1)
			{
				return 4f;
			}
			if (this.DetonationCounter == 0)
			{
				return 10f;
			}
		}
		return 0f;
	}

	private void UpdateDetonationCounter()
	{
		this._counterTextMesh.text = this._shownDetonationCounter.ToString();
		// The shake effect runs only while the real counter is 3 or less, whatever value is shown.
		if (this.DetonationCounter <= 3)
		{
			this.ShakeVFX.gameObject.SetActive(true);
			ShakeVFX.Play();
		}
		else
		{
			ShakeVFX.Stop();
			this.ShakeVFX.gameObject.SetActive(false);
		}
	}

	public override bool IsObstacle()
	{
		return false;
	}

	public override bool IsBomb()
	{
		return true;
	}

	public override void Foomp()
	{
		// A foomp is ignored unless the bomb is in state 0.
		if (this._currentState != 0)
		{
			return;
		}
		base.Foomp();
		this.HideCounter();
	}

	public void BombFoomped()
	{
		this.BoovFoomped();
	}

	protected override void BoovFoomped()
	{
		// Raises the bomb-cleared event and plays the destroy sound.
		if (Bomb.OnBombCleared != null)
		{
			Bomb.OnBombCleared(this);
		}
		
		AudioController.Play("sfx_bomb_destroy");
	}

	/// <summary>
	/// Values of zero or less are ignored. Both values are clamped at 0, and the explosion event
	/// fires whenever the counter ends at zero, even if it was already zero. For example,
	/// Decrement(5) on 2 gives 0 and fires the event.
	/// </summary>
	public void Decrement(int value = 1)
	{
		if (this.IsBomb() && value > 0)
		{
			this.DetonationCounter -= value;
			this._shownDetonationCounter -= value;
			if (this.DetonationCounter < 0)
			{
				this.DetonationCounter = 0;
			}
			if (this._shownDetonationCounter < 0)
			{
				this._shownDetonationCounter = 0;
			}
			this.UpdateDetonationCounter();
			if (this.DetonationCounter == 0 && Bomb.OnBombExplosion != null)
			{
				Bomb.OnBombExplosion();
			}
		}
	}

	public void Increment(int value = 1)
	{
		if (this.IsBomb() && value > 0)
		{
			this.DetonationCounter += value;
			// Only one step is shown at once, and Update climbs the rest. For example,
			// Increment(3) on 5 shows 6, then 7 and 8 over two intervals.
			this._shownDetonationCounter++;
			this.UpdateDetonationCounter();
			AudioController.Play("sfx_bomb_change");
		}
	}

	public void Detonate()
	{
		AudioController.Play("sfx_bomb_explode");
		FXHelper.Effect effectReference = FXHelper.Instance.GetOrCreateEffect("Bomb", false);
		FXHelper.Instance.PlayInstantEffect(effectReference, this._cachedTransform.position + new Vector3(0f, 0f, -10f), Quaternion.identity, null);
		Debug.LogError("bomb detonteee");
		
		for (int i = 0; i < LevelManager.Instance.Objects.Count; i++)
		{
			
			Boov boov = LevelManager.Instance.Objects[i] as Boov;
			if (boov != null && boov != this && boov.CachedRigidBody != null)
			{
				Vector2 diff = boov.CachedTransform.position - _cachedTransform.position;
				// The factor 9/|diff| times diff adds a push of length 9 pointing away from the
				// bomb, whatever the distance. For example, diff (3,0) adds (9,0).
				float magnitude = 1f / diff.magnitude * 9f;
				// Obstacles and kinematic bodies are not pushed.
				if (!boov.IsObstacle() && !boov.CachedRigidBody.isKinematic)
				{
					boov.CachedRigidBody.velocity += magnitude * diff;
				}
			}
		}
		LevelManager.Instance.RecycleObject(this);
	}

	public override void Reset()
	{
		base.Reset();
		this.ShowCounter();
		this.ShakeVFX.Stop();
		this.ShakeVFX.gameObject.SetActive(false);
		this._toShakeTransform.localPosition = Vector3.zero;
		this._timeSinceLastIncrement = 0f;
		// SetInitialDetonationCounter replaces this with the real counter.
		this._shownDetonationCounter = -2147483648;
	}

	protected void HideCounter()
	{
		this.Counter.SetActive(false);
	}

	protected void ShowCounter()
	{
		this.Counter.SetActive(true);
	}

	public override void OnLevelNewTurn()
	{
		if (!this.CachedGameObject.activeSelf)
		{
			return;
		}
		if (!this.IsBomb())
		{
			base.OnLevelNewTurn();
			return;
		}
		// A queued power turns the bomb into a fresh Boov that inherits its position, colour,
		// scale and power. The new Boov is kinematic during the tutorial. The bomb then clears the
		// power, returns to normal state and is recycled.
		if (this.NextPower != Powers.None)
		{
			Boov boov = LevelManager.Instance.GetOrCreateLevelObject("Boov", false) as Boov;
			boov.CachedTransform.position = this.CachedTransform.position;
			boov.SetOriginalColor(this._originalColor);
			boov.SpawnScale = this.SpawnScale;
			boov.NextPower = this.NextPower;
			boov.OnLevelNewTurn();
			boov.CachedRigidBody.isKinematic = LevelManager.Instance.InTutorial;
			this.NextPower = Boov.Powers.None;
			this.SetState(StateNormal);
			LevelManager.Instance.RecycleObject(this);
		}
	}

	public override void UpdateSprite()
	{
		base.UpdateSprite();
		// The counter sprite is lit when the bomb is highlighted or in state 1.
		if (this._highlight || this._currentState == 1)
		{
			this.CounterSprite.SetSprite("Boov_Counting_down_On");
		}
		else
		{
			this.CounterSprite.SetSprite("Boov_Counting_down");
		}
	}
}
