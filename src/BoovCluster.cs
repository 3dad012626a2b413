using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pieces stuck together in tar, carried by this object's body. Each piece starts with a 2 HP tar
/// shell that the first hit breaks (Boov.OnDamage calls UpdateClusterSprite); only then can it be
/// chained. A popped piece leaves the cluster, counting as one cleared "BoovCluster" obstacle, and
/// the empty cluster goes away.
/// </summary>
public class BoovCluster : LevelObject
{
	/// <summary>
	/// Piece states of clustered pieces, numbered after Boov's own StateNormal..StateFeedGorgShip.
	/// </summary>
	public static class BoovClusterState
	{
		public const int LastInCluster = 8;
	}

	public bool Preplaced = false;
	public string FoompEffectName;
	/// <summary>
	/// Name of the child object of each piece that draws its tar shell.
	/// </summary>
	public string TarSpriteName = "Tar";

	private List<Boov> _children = new List<Boov>();

	protected override void Awake()
	{
		base.Awake();

		Boov[] boovs = CachedGameObject.GetComponentsInChildren<Boov>(true);
		for (int i = 0; i < boovs.Length; i++)
		{
			Boov boov = boovs[i];
			_children.Add(boov);
			boov.BoovClusterParent = this;
			boov.CachedDamageable.TotalHP = 2;
			boov.CachedDamageable.Reset();
			boov.RegisterToOnDamage();

			Transform tar = boov.CachedTransform.Find(TarSpriteName);
			if (tar != null)
			{
				boov.TarSprite = tar.GetComponent<tk2dSprite>();
			}
		}
	}

	public string GetFoompEffectName()
	{
		return FoompEffectName;
	}

	/// <summary>
	/// The piece's shell broke: its tar is no longer drawn.
	/// </summary>
	public void UpdateClusterSprite(Boov boov)
	{
		if (boov.TarSprite != null)
		{
			boov.TarSprite.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// The piece becomes a free piece with a body of its own, under the cluster's parent, so that
	/// it outlives the cluster and can go back to the pool. BoovClusterParent is left set, so the
	/// pop still plays the cluster's effect.
	/// </summary>
	public void RemoveChild(Boov boov)
	{
		if (!_children.Remove(boov))
		{
			return;
		}

		BoovClusterManager.Instance.RemoveBoovInList(boov);
		UpdateClusterSprite(boov);
		boov.CachedDamageable.TotalHP = 1;
		boov.CachedTransform.parent = CachedTransform.parent;
		if (boov.CachedRigidBody == null)
		{
			boov.CachedGameObject.AddComponent<Rigidbody2D>();
			boov.CachedRigidBody.isKinematic = false;
		}

		// Pieces recycled without leaving (an infected piece) are no longer ours. The empty cluster
		// is destroyed rather than recycled: the cluster manager already settles the spawn counts.
		_children.RemoveAll(b => b == null || b.BoovClusterParent != this);
		if (_children.Count == 0)
		{
			Destroy(CachedGameObject);
		}
	}
}
