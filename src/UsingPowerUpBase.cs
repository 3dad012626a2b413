using UnityEngine;

/// <summary>
/// Will show to the player how to use a power-up.
/// </summary>
public class UsingPowerUpBase : FTUEGameplaySequenceBase
{
    protected virtual void Awake()
    {
        _mustShowPowerUp = true;
    }

    protected void ShowPointAndClickHand(PowerUp powerup)
    {
        // Power-up buttons always use a fixed hand angle of 45.
        ShowPointAndClickHand(GameHUD.Instance.GetPowerupNormalPosition(powerup), 45f);
    }
}
