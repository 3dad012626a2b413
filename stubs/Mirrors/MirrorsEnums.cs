// Stands in for the studio's backend client (Mirrors): the outcome of a request, its error code and the leaderboard
// collections.
public enum RequestResult
{
	Unknown,
	Succeeded,
	Failed,
	Cancelled
}

public enum RequestErrorCode
{
	None,
	Unauthorized,
	NotFound,
	Conflict
}

public enum LeaderboardCollection
{
	SOCIAL
}
