/*
 * Exposes gameplay cheats and two tunables in the debug menu. While a level manager exists, Update
 * copies the level's shake threshold into ShakeThreshold every frame, and OnValueChanged writes
 * the slider value back, keeping the slider and the level in step. Every action checks
 * LevelManager.Instance and does nothing without it.
 */
using UnityEngine;
using System.Reflection;

public class DebugSectionGameplay : DebugSection 
{
    public void Update()
    {
        if( LevelManager.Instance != null )
        {
            ShakeThreshold = LevelManager.Instance.ShakeDetectionThreshold;
        }
    }

    [DebugAction]
    public System.Action CompleteLevel;
    [DebugAction]
    public System.Action CompleteLevelWith3Stars;
    [DebugAction]
    public System.Action FailLevel;
    [DebugAction]
    public System.Action NoCooldownPowerup;
    [DebugAction]
    public System.Action Reshuffle;
    [DebugAction]
    public System.Action ShakeBoovs;

    /// <summary>
    /// The slider range is 0 to 10; outside a level, Update leaves this value untouched.
    /// </summary>
    [DebugFloat(0.0f, 10.0f)]
    public float ShakeThreshold;

    [DebugBool]
    public bool ForceCharacterAbilityTutorial;

    public override void OnValueChanged( FieldInfo fieldInfo )
    {
        switch( fieldInfo.Name )
        {
            case "CompleteLevel":
            {
                if( LevelManager.Instance != null )
                {
                    // Hides the generated menu before forcing the result, using DebugMenu's static
                    // instance, which Awake must already have set.
                    DebugMenu.Instance.GeneratedMenu.gameObject.SetActive(false);
                    LevelManager.Instance.ForceWin();
                }
                break;
            }

            case "CompleteLevelWith3Stars":
            {
                if( LevelManager.Instance != null )
                {
                    DebugMenu.Instance.GeneratedMenu.gameObject.SetActive(false);
                    // Differs from CompleteLevel only in passing true to ForceWin.
                    LevelManager.Instance.ForceWin(true);
                }
                break;
            }

            case "FailLevel":
            {
                if( LevelManager.Instance != null )
                {
                    DebugMenu.Instance.GeneratedMenu.gameObject.SetActive(false);
                    LevelManager.Instance.ForceFailure();
                }
                break;
            }

            case "NoCooldownPowerup":
            {
                if( LevelManager.Instance != null )
                {
                    // Sets the cooldown of all three power-up slots to 1 second; the menu stays
                    // open for this action.
                    LevelManager.Instance.PowerUpOneUI.GetComponent<PowerUp>().CoolDownInSeconds = 1;
                    LevelManager.Instance.PowerUpTwoUI.GetComponent<PowerUp>().CoolDownInSeconds = 1;
                    LevelManager.Instance.PowerUpThreeUI.GetComponent<PowerUp>().CoolDownInSeconds = 1;
                }
                break;
            }

            case "Reshuffle":
            {
                if( LevelManager.Instance != null )
                {
                    LevelManager.Instance.RequestReshuffle(false);
                }
                break;
            }

            case "ShakeBoovs":
            {
                if( LevelManager.Instance != null )
                {
                    LevelManager.Instance.ShakeBoovs();
                }
                break;
            }
            case "ShakeThreshold":
            {
                if( LevelManager.Instance != null )
                {
                    // Writes the slider's value back so that the next Update reads the same number
                    // instead of reverting it.
                    LevelManager.Instance.ShakeDetectionThreshold = ShakeThreshold;
                }
                break;
            }
            case "ForceCharacterAbilityTutorial":
            {
                // Copies the bool field, whose slider has the positions 0 and 1.
                GameFlowManager.Instance.DebugForceCharacterAbilityTutorial = ForceCharacterAbilityTutorial;
                break;
            }

            default:
                break;
        }
    }
}
