/*
 * Ice block over a cell. Its Damageable reports hits and destruction, which play effects, refresh
 * the sprites and raise OnBreak or OnBroken for the sources subscribed to it, while Update pulses
 * the alpha of the body and of the visible HP bars.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Damageable))]
public class Frozen : LevelObject
{
    /// <summary>
    /// Empty handlers let these events be raised without a null check.
    /// </summary>
    public event Action<Frozen> OnBreak = _ => {};
    public event Action<Frozen> OnBroken = _ => {};

    public tk2dSprite UpperBodySprite = new tk2dSprite();
    public List<tk2dSprite> HPBarSprites = new List<tk2dSprite>();

    public Color AliveColor = Color.white;
    public Color DamagedColor = Color.white;

    public float GlowSpeed = 4f;
    public float GlowIntensity = 0.12f;

    protected override void Awake()
    {
        base.Awake();
        _cachedTransform.position = new Vector3(_cachedTransform.position.x, _cachedTransform.position.y, 200);
        CachedDamageable.OnDamaged += OnDamaged;
        CachedDamageable.OnDestruction += OnDestruction;
    }

    protected void Start()
    {
        UpdateSprite();
    }

    protected void Update()
    {
        // With a speed of 4, glow cycles from 0 to 1 about every 1.57 s, so at intensity 0.12
        // alpha moves between 0.88 and 1.
        float glow = (Mathf.Sin(Time.time * GlowSpeed) + 1f) / 2f;
        float alpha = 1f - (glow * GlowIntensity);
        UpperBodySprite.color = new Color(UpperBodySprite.color.r, UpperBodySprite.color.g, UpperBodySprite.color.b, alpha);
        for (int i = 0; i < HPBarSprites.Count && i < CachedDamageable.HP; ++i)
        {
            HPBarSprites[i].color = new Color(HPBarSprites[i].color.r, HPBarSprites[i].color.g, HPBarSprites[i].color.b, alpha);
        }
    }

    protected void OnDamaged(Damageable.DamageContext context, int oldHP, int newHP)
    {
        // The hit effect plays on the bar just lost: going from HP 3 to 2 uses bar index 2. A
        // fatal hit skips it, and OnDestruction plays its own effect.
        if (newHP > 0 && oldHP <= HPBarSprites.Count)
        {
            FXHelper.Effect effect = FXHelper.Instance.GetOrCreateEffect("FrozenHit", false);
            FXHelper.Instance.PlayInstantEffect(effect, HPBarSprites[oldHP - 1].transform.position, effect.CachedTransform.rotation, null);
        }
        UpdateSprite();

        OnBreak(this);
    }

    protected void OnDestruction(Damageable.DamageContext context)
    {
        FXHelper.Effect smokeEffect = FXHelper.Instance.GetOrCreateEffect("FrozenDeath", false);
		FXHelper.Instance.PlayInstantEffect(smokeEffect, _cachedTransform.position - new Vector3(0, 0, 10), smokeEffect.CachedTransform.rotation, null);
        AudioController.Play("sfx_impact_break");

        // Raised before recycling so the owning source can unsubscribe and drop this child from
        // its list.
        OnBroken(this);

        LevelManager.Instance.RecycleObject(this);

        LevelManager.Instance.RegisterObstacleMatch(GetType().ToString());
    }

    protected void UpdateSprite()
    {
        Color color = CachedDamageable.HP <= 1 ? DamagedColor : AliveColor;
        UpperBodySprite.SetSprite(CachedDamageable.HP <= 1 ? "Baby_Gorg_light_lines_yellow" : "Baby_Gorg_light_lines_green");
        UpperBodySprite.color = new Color(color.r, color.g, color.b, UpperBodySprite.color.a);
        for (int i = 0; i < HPBarSprites.Count; ++i)
        {
            HPBarSprites[i].SetSprite(CachedDamageable.HP <= 1 ? "Baby_Gorg_light_red" : "Baby_Gorg_light_green");
            // Bars with an index below HP stay shown, so HP 2 shows bars 0 and 1; at HP 1 or less
            // the damaged sprites and colour are used.
            HPBarSprites[i].gameObject.SetActive(CachedDamageable.HP > i);
        }
    }
}
