/*
 * Lowers this object to y -1.5 and raises it back to its starting position. ActivateFoomp picks
 * Active or Deactivate. Update moves to Deactivate when the timer runs out and to Idle once the
 * rise completes.
 */
using UnityEngine;

public class Foomper : MonoBehaviour {
    public static Foomper Instance;

    public enum States {
        Active,
        Deactivate,
        Idle
    }

    public float FoompTimeOut;
    private States _currentState;   
    private float _foompRate;

    private float _foompTimeOut;
    private Transform _vacuum;
    private Vector3 _vacuumIdle;
    private Vector3 _vacuumActive;

    void Awake(){
        Instance = this;
        // Starting in Deactivate, the first second eases the object toward its recorded start
        // position before settling in Idle.
        ActivateFoomp(false);
    
        _vacuumIdle = this.transform.position;
        _vacuumActive = new Vector3(_vacuumIdle.x, -1.5f, _vacuumIdle.z);
        _vacuum = this.transform;
    }

    protected void Update (){
        switch(_currentState){
            case States.Active: 
                _foompTimeOut -= Time.deltaTime;        
                // The lerp factor grows by one per second and Lerp clamps it at 1. The move
                // therefore finishes after about one second, and because each step starts from the
                // current position it eases out.
                _foompRate +=  Time.deltaTime * 1f;
                _vacuum.position = Vector3.Lerp(_vacuum.position,_vacuumActive,_foompRate);

                // For example, with FoompTimeOut at 3 the object begins rising three seconds after
                // activation.
                if(_foompTimeOut <= 0)
                    SetState(States.Deactivate);
            break;
            case States.Deactivate: 
                _foompRate += Time.deltaTime * 1f;
                _vacuum.position = Vector3.Lerp(_vacuum.position,_vacuumIdle,_foompRate);

               if(_foompRate >= 1)
                   SetState(States.Idle);
            break;
        }   
    }

    private void SetState(States newState){ 
        _currentState = newState; 
        OnStateChange(_currentState);
    }
    
    private void OnStateChange(States _currentState){
        switch(_currentState) {
            case States.Active:
                _foompTimeOut = FoompTimeOut;
                _foompRate = 0;
                break;
            case States.Deactivate:
                _foompTimeOut = 0;
                _foompRate = 0;
                break;
        }
    }

    public void ActivateFoomp(bool activate){
        if (activate == true)
            SetState(Foomper.States.Active);
        else
            SetState(Foomper.States.Deactivate);
    }

    public States GetCurrentState(){ return _currentState; }
}
