namespace PlayerProfilePages
{
	/// <summary>
	/// Game session state that must survive the app being killed: whether a life is owed because a
	/// level was left without ending.
	/// </summary>
	public class PageGame : HomePlayerProfilePage
	{
		private bool _shouldLoseLifeAtLaunch;

		public bool ShouldLoseLifeAtLaunch
		{
			get { return _shouldLoseLifeAtLaunch; }
			set
			{
				if (_shouldLoseLifeAtLaunch != value)
				{
					Unsync();
					_shouldLoseLifeAtLaunch = value;
				}
			}
		}

		protected override void GrabData()
		{
			_shouldLoseLifeAtLaunch = Data.GrabBool("sl", false);
		}

		protected override void PutData()
		{
			Data.Put("sl", _shouldLoseLifeAtLaunch);
		}
	}
}
