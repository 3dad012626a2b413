/*
 * Abstract level limit; the subclasses shown report enabled once their limit is reached.
 */
using System;

[Serializable]
public abstract class RestrictionBase {

    public abstract bool	IsEnabled();
	public abstract string	FailMessage();
	public abstract bool	IsCritical();
    public abstract void    Reset();

}
