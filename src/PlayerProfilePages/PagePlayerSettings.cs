/*
 * Holds the color-blind toggle, loaded from and saved under key "b". The setter marks the page
 * unsynced only when the value changes.
 */
namespace PlayerProfilePages
{
	public class PagePlayerSettings : HomePlayerProfilePage
	{
		private bool _colorBlindOn;

		public bool ColorBlindOn
		{
			get { return _colorBlindOn; }
			set
			{
				if (_colorBlindOn != value)
				{
					Unsync();
					_colorBlindOn = value;
				}
			}
		}

		protected override void GrabData()
		{
			_colorBlindOn = Data.GrabBool("b", false);
		}

		protected override void PutData()
		{
			Data.Put("b", _colorBlindOn);
		}
	}
}
