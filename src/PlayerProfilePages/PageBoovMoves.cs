using System;
using System.Collections.Generic;

namespace PlayerProfilePages
{
	/// <summary>
	/// Character special moves: unlocked bits, whether each move's tutorial was shown, and the
	/// saved meter ratio (0 to 1) of each move.
	/// </summary>
	public class PageBoovMoves : HomePlayerProfilePage
	{
		/// <summary>
		/// Array position is the bit and list index, matching MigrationToSchemaVersion2.
		/// </summary>
		private readonly string[] kBoovMoveIds = Character.kAvailableSpecialMoves;

		private PersistentDataBitfield _unlockedBoovMoves = new PersistentDataBitfield();
		private PersistentDataBitfield _boovMovesFTUEDone = new PersistentDataBitfield();
		private List<float> _boovMoveRatios = new List<float>();

		protected override void GrabData()
		{
			_unlockedBoovMoves = Data.GrabBitfield("bu", kBoovMoveIds.Length);
			_boovMovesFTUEDone = Data.GrabBitfield("bt", kBoovMoveIds.Length);
			_boovMoveRatios = Data.GrabList<float>("br");
		}

		protected override void PutData()
		{
			Data.Put("bu", _unlockedBoovMoves);
			Data.Put("bt", _boovMovesFTUEDone);
			Data.Put("br", _boovMoveRatios);
		}

		public bool IsBoovMoveUnlocked(string id)
		{
			int index = GetBoovMoveIndex(id);
			return index >= 0 && _unlockedBoovMoves.Get(index);
		}

		public void SetBoovMoveUnlocked(string id)
		{
			SetBit(_unlockedBoovMoves, id);
		}

		public bool IsBoovMoveFTUEDone(string id)
		{
			int index = GetBoovMoveIndex(id);
			return index >= 0 && _boovMovesFTUEDone.Get(index);
		}

		public void SetBoovMoveFTUEDone(string id)
		{
			SetBit(_boovMovesFTUEDone, id);
		}

		public float GetBoovMoveRatio(string id)
		{
			int index = GetBoovMoveIndex(id);
			if (index < 0 || index >= _boovMoveRatios.Count)
			{
				return 0f;
			}

			return _boovMoveRatios[index];
		}

		/// <summary>
		/// Called every frame while a move's meter is live, so the page is only marked as changed
		/// when the ratio differs.
		/// </summary>
		public void SetBoovMoveRatio(string id, float ratio)
		{
			int index = GetBoovMoveIndex(id);
			if (index < 0 || GetBoovMoveRatio(id) == ratio)
			{
				return;
			}

			while (_boovMoveRatios.Count <= index)
			{
				_boovMoveRatios.Add(0f);
			}

			_boovMoveRatios[index] = ratio;
			Unsync();
		}

		private void SetBit(PersistentDataBitfield bitfield, string id)
		{
			int index = GetBoovMoveIndex(id);
			if (index < 0 || bitfield.Get(index))
			{
				return;
			}

			bitfield.Set(index, true);
			Unsync();
		}

		private int GetBoovMoveIndex(string id)
		{
			return Array.IndexOf(kBoovMoveIds, id);
		}
	}
}
