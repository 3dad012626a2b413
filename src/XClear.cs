/*
 * Power-up that, while activated, waits for a click on a Boov, then damages level objects crossed
 * by the two diagonals through it and plays two crossed rainbow line effects before reporting its
 * use. A hit object must be on screen and damageable, and rainbow Boovs are passed over. If the
 * level ends while the power-up is activated, it returns to Available unused.
 */
using UnityEngine;

public class XClear : PowerUp
{
    public Camera GameCamera;

    protected override void Update()
    {
        base.Update();
        if (_currentState == PowerUpStates.Activated)
        {
            if (LevelManager.Instance.CurrentState != LevelManager.GameLogicStates.Ended)
            {
                if (Input.GetMouseButtonDown(0))
                {
                    Vector3 screenPoint = Input.mousePosition;
                    Vector3 worldPoint = GameCamera.ScreenToWorldPoint(screenPoint);

                    // A zero direction makes the cast report the collider lying under the point
                    // itself.
                    RaycastHit2D hit = Physics2D.Raycast(worldPoint, Vector2.zero);
                    GameObject hittedGO = null;
                    if (hit.collider != null)
                    {
                        hittedGO = hit.collider.gameObject;
                    }
                    if (hittedGO != null && hittedGO.GetComponent<Boov>() != null)
                    {
                        Vector2[] directions = new Vector2[]
                        {
                        new Vector2(1f, 1f),
                        new Vector2(-1f, 1f)
                        };

                        Vector3 explodeFXPos = new Vector3(hittedGO.transform.position.x, hittedGO.transform.position.y, hittedGO.transform.position.z - 10);

                        // Runs for i = 45 and 135, turning one effect along each diagonal below.
                        for (int i = 45; i < 180; i += 90)
                        {
                            FXHelper.Effect effect = FXHelper.Instance.GetOrCreateEffect("BoovLineExplode_Rainbow", false);
                            FXHelper.Instance.PlayInstantEffect(effect, explodeFXPos, Quaternion.Euler(0f, 0f, (float)i), null);
                        }

                        foreach (Vector2 direction in directions)
                        {
                            // Starting 100 direction-lengths back and casting with no distance
                            // limit covers both sides of the clicked Boov; for a Boov at (0,0) and
                            // direction (1,1), the cast starts at (-100,-100). The clicked Boov
                            // lies on both diagonals, so unless it is rainbow it is damaged twice.
                            RaycastHit2D[] diagonalHits = Physics2D.RaycastAll((Vector2)hittedGO.transform.position - direction * 100.0f, direction);

                            for (int i = 0; i < diagonalHits.Length; i++)
                            {
                                LevelObject levelObj = diagonalHits[i].collider.GetComponent<LevelObject>();
                                if (levelObj != null && levelObj.CachedDamageable != null && LevelManager.Instance.IsOnScreen(levelObj, 1f))
                                {
                                    var boov = levelObj as Boov;
                                    if (boov != null)
                                    {
                                        if (boov.IsRainbow())
                                            continue;
                                        boov.SetHighlight(true);
                                        boov.SetHighlightColor(Color.blue);
                                    }

                                    levelObj.CachedDamageable.Damage(Damageable.DamageContext.Initial(Damageable.DamageTypes.PowerUps, this), 1f);
                                }
                            }
                        }

                        // Called once per successful click, however many objects were hit.
                        OnPowerUpUsed();
                    }
                }
            }
            else
            {
                // The level ended while the power-up was activated, so it becomes available again
                // without being used.
                SetState(PowerUpStates.Available);
            }
        }
    }
}
