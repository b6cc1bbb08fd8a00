/*
 * Declares a contact record. Name parts, picture, ringtone and timestamps are scalar properties.
 * Each repeating detail, such as phones, emails, addresses, dates or groups, sits in its own typed
 * property list. The contact is keyed by an integer Id, tracked as a data item and synced on its
 * own.
 */
using System;

namespace ZALRELIN.Device
{
    public interface IContact : IDataItem, IIntIdKeyDataItem, IMobileItemSync
    {
        string Account { get; set; }
        string AccountType { get; set; }

        string GivenName { get; set; }
        string MiddleName { get; set; }
        string FamilyName { get; set; }
        /// <summary>
        /// FullName has no setter. Callers change the name through GivenName, MiddleName and
        /// FamilyName instead.
        /// </summary>
        string FullName { get; }
        string FormalName { get; set; }
        byte[] PictureData { get; set; }
        string Picture { get; set; }
        string RingTone { get; set; }
        DateTime CreateTime { get; set; }
        DateTime ModifyTime { get; set; }

        // Extended Data
        string Prefix { get; set; }
        string Suffix { get; set; }
        string GivenPronunciation { get; set; }
        string FamilyPronunciation { get; set; }
        string MiddlePronunciation { get; set; }
        bool Favorited { get; set; }

        /// <summary>
        /// These lists have no setter. Entries are added, found and rolled back through each list's
        /// own methods, and RejectChanges applies per list.
        /// </summary>
        IContactGroupPropertyList Groups { get; }
        IContactNormalPropertyList Emails { get; }
        IContactNormalPropertyList PhoneNumbers { get; }
        IContactIMPropertyList IMAddresses { get; }
        IContactAddressPropertyList Addresses { get; }
        IContactOrganizationPropertyList Organizations { get; }
        IContactNormalPropertyList Websites { get; }
        IContactStringPropertyList NickNames { get; }
        IContactStringPropertyList Notes { get; }
        IContactDatePropertyList Dates { get; }
        IContactNormalPropertyList Sips { get; }
    }
}
