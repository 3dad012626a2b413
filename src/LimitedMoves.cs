/*
 * Move-count restriction for a level: it triggers once the level's move counter reaches the base
 * limit plus any moves added during play, and it counts as critical at three moves left or fewer.
 */
using System;
using UnityEngine;

public class LimitedMoves : RestrictionBase {

	public int MaximumMoves;
    
	public int AdditionalMoves {get;protected set;}
    
	public int MaximumMovesWithAdditionalMoves
	{
		get
		{
			return MaximumMoves + AdditionalMoves;
		}
	} 

	public LimitedMoves()
	{
		Reset();
	}

	public override bool IsEnabled()
	{
		// Triggers at equality: a limit of 20 plus 5 added moves triggers on move 25.
		return (LevelManager.Instance.MoveCounter >= MaximumMovesWithAdditionalMoves);
	}
	
	public override string FailMessage()
	{
		return "The maximum number of moves allowed was reached (" + MaximumMovesWithAdditionalMoves.ToString() + " moves)";
	}

	public int MovesLeft
	{
		get {return (Math.Max(0, MaximumMovesWithAdditionalMoves - LevelManager.Instance.MoveCounter));}
	}

	public void AddToMaximum(int addMove)
	{
		AdditionalMoves += addMove;
	}

    public override void Reset()
    {
        AdditionalMoves = 0;
    }

	public override bool IsCritical() 
	{
		return MovesLeft <= 3;
	}
}
