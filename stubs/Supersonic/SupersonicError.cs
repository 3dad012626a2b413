// Stand-in for the Supersonic ads SDK's SupersonicError and SupersonicPlacement (the rewarded placement).
public class SupersonicError
{
	public int Code;
	public string Description;

	public SupersonicError(int code, string description)
	{
		Code = code;
		Description = description;
	}
}

public class SupersonicPlacement
{
}
