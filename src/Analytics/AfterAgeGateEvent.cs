/*
 * Carries no fields, so only its type identifies the event when reported.
 */
namespace Analytics
{
	public class AfterAgeGateEvent : IAnalyticsEvent
	{
	}
}
