namespace Analytics
{
	/// <summary>
	/// Occurs on Rate This App pop up for each answer given.
	/// </summary>
	public class RateThisAppEvent : IAnalyticsEvent
	{
		/// <summary>
		/// Types of answer triggered in the Rate this App pop up.
		/// </summary>
		public enum Answers
		{
			/// <summary>
			/// The yes option triggers is for the awnser "Yes, love it!"
			/// </summary>
			Yes,

			/// <summary>
			/// The no option triggers is for the awnser "Niet".
			/// </summary>
			No,

			/// <summary>
			/// The later option triggers is for the awnser "Now now" or "No, thanks".
			/// </summary>
			Later
		}

		public Answers Answer = Answers.Later;

		public bool IsFirstTime;
	
		/// <summary>
		/// The constructor always overwrites the Later default.
		/// </summary>
		public RateThisAppEvent ( Answers answer, bool isFirstTime )
		{
			this.Answer = answer;
			this.IsFirstTime = isFirstTime;
		}
	}
}
