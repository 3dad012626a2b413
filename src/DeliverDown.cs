/*
 * Lets a body fall, or rise after a shake, whenever a move is played or a power is used. After two
 * seconds, once its vertical speed is under 0.5, it restores the gravity scale and freezes the
 * body as kinematic.
 */
using UnityEngine;

public class DeliverDown : MonoBehaviour {

	public Rigidbody2D RigidBody { get; set; }

	private float _timer;	
	private float _originalGravityScale;

	void Awake() {
		LevelManager.Instance.OnMovePlaying += OnMoveInGame;
        LevelManager.Instance.OnShakeBoovs += OnBoovShake; 
        Boov.OnBoovPowerUsed += OnMoveInGame;

		RigidBody = gameObject.GetComponent<Rigidbody2D>();
        
  }

    void Start() {
        _originalGravityScale = RigidBody.gravityScale;
    }

    void OnDisable() {
		LevelManager.Instance.OnMovePlaying -= OnMoveInGame;
	    LevelManager.Instance.OnShakeBoovs -= OnBoovShake;
        Boov.OnBoovPowerUsed -= OnMoveInGame;
	}

	void Update() {
		_timer += Time.deltaTime;

		// The timer is reset by each move, so the body has two seconds to start moving before a
		// low velocity can freeze it again.
		if (RigidBody.velocity.y < 0.5f && _timer > 2.0f) {
			RigidBody.gravityScale = _originalGravityScale;
			RigidBody.isKinematic = true;
		}
	}

	void OnBoovShake() {
        RigidBody.gravityScale = -1;
		OnMoveInGame();
	}

	void OnMoveInGame() {
		RigidBody.isKinematic = false;
		_timer = 0f;
	}
}
