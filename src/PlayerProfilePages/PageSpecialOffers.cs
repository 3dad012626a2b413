/*
 * Tracks special offers by id on a profile page, recording when each was first added and how many
 * times it was bought, in a dictionary of SpecialOfferData loaded and saved under one key. Readers
 * return DateTime.MinValue or 0 for unknown ids without adding them, while the increment and
 * update methods create an entry first. An added time of DateTime.MinValue marks an offer that has
 * not been stamped yet.
 */
using System.Collections.Generic;
using System;

namespace PlayerProfilePages
{
    public class PageSpecialOffers : HomePlayerProfilePage
    {
        private Dictionary<string, SpecialOfferData> _specialOffers;

        protected override void GrabData()
        {
            _specialOffers = Data.GrabPlayerProfileDataDictionary<SpecialOfferData>("s");
        }

        protected override void PutData()
        {
            Data.PutPlayerProfileDataDictionary("s", _specialOffers);
        }

        public void FixTimersIfNeeded()
        {
            // Pulls any added time that lies in the future back to now, calling Unsync once for
            // each offer changed.
            foreach (KeyValuePair<string, SpecialOfferData> pair in _specialOffers)
            {
                if (pair.Value.AddedTime > DateTime.UtcNow)
                {
                    pair.Value.AddedTime = DateTime.UtcNow;
                    Unsync();
                }
            }
        }

        public DateTime GetSpecialOfferAddedTime(string id)
        {
            SpecialOfferData specialOfferData;
            if (_specialOffers.TryGetValue(id, out specialOfferData))
            {
                return specialOfferData.AddedTime;
            }

            return DateTime.MinValue;
        }

        public int GetSpecialOfferPurchaseCount(string id)
        {
            SpecialOfferData specialOfferData;
            if (_specialOffers.TryGetValue(id, out specialOfferData))
            {
                return specialOfferData.PurchaseCount;
            }

            return 0;
        }

        public void IncrementSpecialOfferPurchaseCount(string id)
        {
            AddNewSpecialOfferDataIfNeeded(id);
            _specialOffers[id].PurchaseCount++;
            Unsync();
        }

        public bool UpdateSpecialOfferAddedTimeIfNeeded(string id)
        {
            AddNewSpecialOfferDataIfNeeded(id);

            // Stamps the time only once, so it returns true on the first call for an id and false
            // on every later call.
            if (_specialOffers[id].AddedTime == DateTime.MinValue)
            {
                _specialOffers[id].AddedTime = DateTime.UtcNow;
                Unsync();
                return true;
            }

            return false;
        }

        void AddNewSpecialOfferDataIfNeeded(string id)
        {
            if (!_specialOffers.ContainsKey(id))
            {
                _specialOffers.Add(id, new SpecialOfferData());
            }
        }
    }
}
