/*
 * Keeps the player's language and reached-level text as strings on a profile page, defaulting to
 * "Level 1" and "English" when absent; each setter calls Unsync only when the value changes.
 */
namespace PlayerProfilePages
{
    public class PageSocialMap : HomePlayerProfilePage
    {
        private string _language;
        private string _reachedLevel;

        public string Language { get { return _language; } set { if (_language != value) { Unsync(); _language= value; } } }
        public string ReachedLevel { get { return _reachedLevel; } set { if (_reachedLevel != value) { Unsync(); _reachedLevel = value; } } }

        public PageSocialMap() : base()
        {
        }

        protected override void GrabData()
        {
            _reachedLevel = Data.GrabString("r", "Level 1");
            _language = Data.GrabString("l", "English");
        }

        protected override void PutData()
        {
            Data.Put("r", _reachedLevel);
            Data.Put("l", _language);
        }
    }
}
