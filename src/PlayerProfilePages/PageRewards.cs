/*
 * Keeps the unlocked reward ids of a profile page as a list saved under one key; SetRewardUnlocked
 * adds an id only once and calls Unsync only then, and IsRewardUnlocked checks membership.
 */
using System.Collections.Generic;

namespace PlayerProfilePages
{
    public class PageRewards : HomePlayerProfilePage
    {
        private List<string> _rewards = new List<string>();

        protected override void GrabData()
        {
            _rewards = Data.GrabList<string>("cu");
        }
        
        protected override void PutData()
        {
            Data.Put("cu", _rewards);
        }

        public void SetRewardUnlocked(string id)
        {
            if (!_rewards.Contains(id))
            {
                _rewards.Add(id);
                Unsync();
            }
        }

        public bool IsRewardUnlocked(string id)
        {
            return _rewards.Contains(id);
        }
    }
}
