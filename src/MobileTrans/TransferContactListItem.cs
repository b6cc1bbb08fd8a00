/*
 * Copies contacts from a source device to a destination device, merging each one into a matching
 * destination contact or creating a new one. The constructor fills SubItems with up to a requested
 * number of source contacts; Transfer then clears or loads the destination store, creates groups
 * on the destination, and walks SubItems to copy, save and report each contact. Group transfer has
 * to run before contact transfer, because contacts are later assigned to destination groups that
 * are looked up by name and account. Property labels such as phone or email types are mapped from
 * the source device's label table to the destination's. Three per-instance dictionaries cache
 * account and group membership results computed over the source contact list.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Resources;
using System.Diagnostics;

using ZALRELIN.Device;
using A;

namespace MobileTrans
{
    /// <summary>
    /// Transfer list entry for the contacts category: each TransferItem in SubItems wraps one
    /// source IContact, and curItem tracks the one being saved so the save callbacks can update its
    /// step.
    /// </summary>
    public class TransferContactListItem : TransferListItem
    {
        /// <summary>
        /// Order matters here: destCapacitabibities must be read before any merge runs, and Init
        /// fills SubItems before transedCount is reset. Because Init is virtual and called from the
        /// constructor, an override in a derived class runs before that derived class's own
        /// constructor body.
        /// </summary>
        public TransferContactListItem(int initialID, IMobileDevice srcDevice, IMobileDevice dstDevice, IRootTransferTask rootTask, int nTransCount)
            : base(initialID, srcDevice, dstDevice, rootTask)
        {
            listType = MobileTrans.UI.TransferContent.kTransferContent_Contacts;

            // Read once from the destination's contact manager; MergeNote and MergeNickName later
            // test its MultiNotes and MultiNickNames flags to decide between adding entries and
            // appending to the first one.
            destCapacitabibities = destDevice.ContactManager.Capacitabibities;

            Init(nTransCount);

            transedCount = 0;
        }

        #region Override methods


        #region After Step 2 Scanned, Init the list data
        /// <summary>
        /// Takes the first Math.Min(source count, nTransCount) source contacts in list order and
        /// wraps each in a TransferItem. With 250 source contacts and nTransCount 100, TotalCount
        /// becomes 100 and only contacts 0 to 99 are listed. A missing source ContactManager gives
        /// a count of 0, so the loop does not touch it.
        /// </summary>
        protected virtual void Init(int nTransCount)
        {
            int nMaxCount = nTransCount;
            int nCount = (sourceDevice.ContactManager == null) ? 0 : sourceDevice.ContactManager.Contacts.Count;

            int nRealTransferCount = Math.Min(nCount, nMaxCount);

            GroupName = "Contacts";
            TotalCount = nRealTransferCount;

            // Item IDs follow the group's own ID: with groupID 10 and three contacts, the items
            // get IDs 11, 12 and 13.
            int itemID = groupID + 1;

            for (int j = 0; j < nRealTransferCount; j++)
            {
                IContact contact = sourceDevice.ContactManager.Contacts[j];
                string name = contact.FullName;
                // The display name falls back to the first phone number, then to the first email;
                // a contact with none of these keeps its empty or null FullName as the item name.
                if (string.IsNullOrEmpty(name))
                {
                    if (contact.PhoneNumbers.Count > 0)
                        name = contact.PhoneNumbers[0].Value;
                    else
                    {
                        if (contact.Emails.Count > 0)
                            name = contact.Emails[0].Value;
                    }
                }
                TransferItem ti = new TransferItem(itemID, name, groupID, contact);
                SubItems.Add(ti);
                itemID++;
            }

        }
        #endregion


        #region After Step 4, LoadData..., 
        /// <summary>
        /// Blocks through three stages: prepare the destination store, transfer groups, then
        /// transfer contacts. It returns false only when cancellation is seen after preparation or
        /// after groups; once TransferContact runs it returns true, even if that method stopped
        /// early on cancel or individual contacts failed.
        /// </summary>
        public override bool Transfer()
        {
            StepState = StepStates.Loading;
            if (rootTask.CleanBeforeTransfer)
            {
                // Wiping the destination replaces loading it, so the load branch below is only
                // taken when no clean was requested. curTask holds the running task only while it
                // is being waited on.
                curTask = destDevice.ContactManager.ClearAll(null, null);
                curTask.WaitDone();
                curTask = null;
            }
            else if (destDevice.ContactManager != null && destDevice.ContactManager.SyncState != SyncState.Loaded)
            {
                // Loading is needed so FindSameContact and the group lookups see the destination's
                // existing contacts and groups.
                PhoneTransferTrace.Log("[PT] LoadData: destDevice.ContactManager.Load");
                curTask = destDevice.ContactManager.Load(null, null);
                curTask.WaitDone();
                curTask = null;
            }
            StepState = StepStates.Loaded;

            if (rootTask.IsCanceled)
            {
                return false;
            }

            // Groups go first: ProcessContactGroup assigns contacts to destination groups by
            // looking them up by name and account, so those groups must already exist.
            TransferContactGroup();
            
            if (rootTask.IsCanceled)
            {
                return false;
            }

            TransferContact();

            return true;
        }

        /// <summary>
        /// Does nothing unless both source and destination report the Groups capability. Android
        /// sources going to iOS or Android use the account-aware path in
        /// TransferAndroidOrIOSGroupToOther. Every other pair copies each source group whose name
        /// has no case-matched equal on the destination, assigns it the destination default
        /// account, and saves all groups once at the end.
        /// </summary>
        private void TransferContactGroup()
        {
            IContactManager sContactM = sourceDevice.ContactManager;
            IContactManager dContactM = destDevice.ContactManager;

            IContactGroupList destGroups = dContactM.Groups;
            IContactGroupList groups = sContactM.Groups;

            // Both masks are compared to the flag itself, so each side must have the Groups bit
            // set.
            if ((sContactM.Capacitabibities & ContactCapacitabilities.Groups) == ContactCapacitabilities.Groups
                && ((dContactM.Capacitabibities & ContactCapacitabilities.Groups) == ContactCapacitabilities.Groups))
            {
                // && binds tighter than ||, so this reads as (Android to iOS) or (Android to
                // Android); only Android sources reach TransferAndroidOrIOSGroupToOther from here.
                if (sourceDevice.DeviceInfo.OSPlatform == DevicePlatform.Android && destDevice.DeviceInfo.OSPlatform == DevicePlatform.iOS
                    || sourceDevice.DeviceInfo.OSPlatform == DevicePlatform.Android && destDevice.DeviceInfo.OSPlatform == DevicePlatform.Android)
                {
                    TransferAndroidOrIOSGroupToOther();
                }
                else if (groups != null && groups.Count > 0)
                {
                    string accountName;
                    string accountType;
                    // The default account is resolved once and reused for every new group; on
                    // platforms where the lookup fails both values are empty strings.
                    GetTargetDefaultAccount(out accountName, out accountType);

                    foreach (IContactGroup group in groups)
                    {
                        // Returning here skips the Save below, so groups added earlier in this
                        // loop are not saved by this method.
                        if (rootTask.IsCanceled || destDevice == null)
                            return;

                        bool isExists = false;
                        // Matching is by name only; a destination group with the same name in
                        // another account still counts as existing.
                        foreach (IContactGroup destGroup in destGroups)
                        {
                            if (TransferUtils.SameText(destGroup.Name, group.Name))
                            {		//We do not consider account here, 2015-06-18
                                isExists = true;
                                break;
                            }
                        }
                        if (!isExists)
                        {
                            IContactGroup newGroup = dContactM.Groups.Add(group.Name);
                            newGroup.AccountName = accountName;
                            newGroup.AccountType = accountType;
                        }
                    }

                    PhoneTransferTrace.Log("[PT] TransferContacts: dContactM.Groups.Save");
                    // Save can return null, in which case there is nothing to wait for.
                    curTask = dContactM.Groups.Save(null, null);
                    if (curTask != null)
                    {
                        curTask.WaitDone();
                        curTask = null;
                    }
                }
            }
        }

        /// <summary>
        /// Appends "_" plus the account type to a group name unless it already ends with that
        /// suffix, ignoring case. Examples: ("Family", x, "com.google") gives "Family_com.google";
        /// ("Family_COM.GOOGLE", x, "com.google") stays unchanged; an empty accountType leaves the
        /// name as is; an empty groupName returns accountType itself, which is how account-named
        /// groups are formed.
        /// </summary>
        private string GroupNameConcatAccount(string groupName, string accountName, string accountType)
        {
            if (string.IsNullOrEmpty(groupName))
                return accountType;

            if (!string.IsNullOrEmpty(accountType)
                && !groupName.EndsWith("_" + accountType, StringComparison.OrdinalIgnoreCase) )
                return groupName = groupName + "_" + accountType;

            return groupName;
        }

        /// <summary>
        /// Creates the special per-account groups first, then one destination group for each source
        /// group that has at least one member, and saves them in one Save call. Empty source groups
        /// are skipped. AddNewGroup skips names already present in the destination default account.
        /// </summary>
        private void TransferAndroidOrIOSGroupToOther()
        {
            bool isSrcAndroid = sourceDevice.DeviceInfo.OSPlatform == DevicePlatform.Android;
            CreateSpecialGroupOnDestDevice();
            //Create the normal groups.
            foreach (IContactGroup group in sourceDevice.ContactManager.Groups)
            {
                // Membership results are cached per group ID, so repeated checks over large
                // contact lists are scanned once.
                if (IsSourceGroupContainsContact(group.Id))
                {
                    string newGroupName = group.Name;
                    // This reduces to: add the account type suffix unless the source is Android
                    // and the group belongs to the "Local" account, which keeps its plain name.
                    if (!isSrcAndroid || (isSrcAndroid && !string.Equals(group.AccountName, "Local", StringComparison.OrdinalIgnoreCase)))
                    {
                        newGroupName = GroupNameConcatAccount(newGroupName, group.AccountName, group.AccountType);
                    }
                    AddNewGroup(newGroupName);
                }
            }

            //Save the created groups.
            curTask = destDevice.ContactManager.Groups.Save(null, null);
            // Save may return null; curTask is cleared either way so no finished task stays
            // referenced.
            if (curTask != null)
            {
                curTask.WaitDone();
            }
            curTask = null;
        }

        /// <summary>
        /// Adds newGroupName to the destination under the destination default account, unless a
        /// group with the same name already exists in that account. The duplicate check only runs
        /// when GetTargetDefaultAccount succeeds and returns a non-empty account name; otherwise
        /// the group is added unconditionally with whatever account values were returned.
        /// </summary>
        private void AddNewGroup(string newGroupName)
        {
            bool isFond = false;
            string targetAccountName, targetAccountType;
            // When this returns false both out values are empty strings, no duplicate check
            // happens and the new group gets empty account fields.
            if (GetTargetDefaultAccount(out targetAccountName, out targetAccountType))
            {
                foreach (IContactGroup destGroup in destDevice.ContactManager.Groups)
                {
                    if (TransferUtils.SameText(newGroupName, destGroup.Name)
                        && !string.IsNullOrEmpty(targetAccountName) && TransferUtils.SameText(destGroup.AccountName, targetAccountName))
                    {
                        isFond = true;
                        break;
                    }
                }
            }

            if (!isFond)
            {
                IContactGroup newGroup = destDevice.ContactManager.Groups.Add(newGroupName);
                newGroup.AccountName = targetAccountName;
                newGroup.AccountType = targetAccountType;
            }
        }

        /// <summary>
        /// For each source account that owns contacts, creates the group that holds its contacts
        /// without a group. If the account has groups with members, that group is "Ungrouped" plus
        /// the account type suffix, and only if some contact of the account has no group. If it has
        /// none, the group is named after the account type. The Android "Local" account is skipped
        /// in both cases, matching ProcessContactGroup.
        /// </summary>
        private void CreateSpecialGroupOnDestDevice()
        {
            //Create the groups of ungrouped for all the device accounts
            foreach (IContactAccount account in sourceDevice.ContactManager.Accounts)
            {
                if (IsSourceAccountContainsContact(account.Name))
                {
                    // True when at least one group of this account has members; this decides
                    // between the "Ungrouped_<type>" name and the plain account type name.
                    if (IsAnyAccountGroupContainsContacts(account.Name))
                    {//The account contains a'ungrouped' group.
                        if (IsAccountContainsUngroupedContact(account))
                        {
                            if (sourceDevice.DeviceInfo.OSPlatform != DevicePlatform.Android
                                || !TransferUtils.SameText(account.Name, "Local"))
                            {
                                string newGroupName = "Ungrouped";
                                // For example an account of type "com.google" with one ungrouped
                                // contact produces "Ungrouped_com.google"; ProcessContactGroup
                                // builds the same name to find it later.
                                newGroupName = GroupNameConcatAccount(newGroupName, account.Name, account.Type);
                                AddNewGroup(newGroupName);
                            }
                        }//The account not exists any ungrouped contact.
                    }
                    else
                    {//The account not exists any groups.
                        if (sourceDevice.DeviceInfo.OSPlatform != DevicePlatform.Android
                            || !TransferUtils.SameText(account.Name, "Local"))
                        {
                            // ProcessContactGroup looks this group up by the contact's
                            // AccountType, so the two names must stay identical.
                            AddNewGroup(account.Type);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scans all source contacts on every call and returns true at the first contact of this
        /// account that belongs to no group; the result is not cached.
        /// </summary>
        private bool IsAccountContainsUngroupedContact(IContactAccount account)
        {
            //see if this account contains ungrouped contact in any group
            foreach (IContact c in sourceDevice.ContactManager.Contacts)
            {
                if (TransferUtils.SameText(c.Account, account.Name) && c.Groups.Count == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true as soon as any source group's account name matches the account's name,
        /// using the same SameText comparison as the other helpers.
        /// </summary>
        private bool IsSourceAccountContainsGroup(IContactAccount account)
        {
            foreach (IContactGroup group in sourceDevice.ContactManager.Groups)
            {
                if (TransferUtils.SameText(group.AccountName, account.Name))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true if some source group of this account has at least one member, caching the
        /// answer per account name. A null name returns false without caching; an empty name never
        /// satisfies the loop test and is cached as false. Keys use the dictionary's default
        /// comparer, so names differing only in case are cached separately.
        /// </summary>
        private bool IsAnyAccountGroupContainsContacts(string accountName)
        {
            if (accountName == null)
                return false;

            // Created lazily on first use and kept for the life of this item, so results assume
            // the source contacts and groups do not change during the transfer.
            if (dictAccountGroups == null)
            {
                dictAccountGroups = new Dictionary<string, bool>();
            }

            if (dictAccountGroups.ContainsKey(accountName))
                return dictAccountGroups[accountName];

            foreach (IContactGroup group in sourceDevice.ContactManager.Groups)
            {
                if (!string.IsNullOrEmpty(accountName) && TransferUtils.SameText(group.AccountName, accountName)
                    && IsSourceGroupContainsContact(group.Id))
                {
                    dictAccountGroups.Add(accountName, true);
                    return true;
                }
            }
            // Negative results are cached too, so each account name is scanned at most once.
            dictAccountGroups.Add(accountName, false);
            return false;
        }

        /// <summary>
        /// Returns whether any source contact belongs to the given account, cached per name in
        /// dictAccountContacts. Unlike IsAnyAccountGroupContainsContacts there is no null test
        /// first, and Dictionary.ContainsKey throws ArgumentNullException for a null key. An empty
        /// name is cached as false.
        /// </summary>
        private bool IsSourceAccountContainsContact(string accountName)
        {
            if (dictAccountContacts == null)
            {
                dictAccountContacts = new Dictionary<string, bool>();
            }

            if (dictAccountContacts.ContainsKey(accountName))
                return dictAccountContacts[accountName];

            foreach (IContact contact in sourceDevice.ContactManager.Contacts)
            {
                if (!string.IsNullOrEmpty(accountName) && TransferUtils.SameText(contact.Account, accountName))
                {
                    dictAccountContacts.Add(accountName, true);
                    return true;
                }
            }
            dictAccountContacts.Add(accountName, false);
            return false;
        }

        /// <summary>
        /// Returns whether any source contact lists groupID among its groups, caching both outcomes
        /// per ID. Each uncached ID costs one scan of all source contacts.
        /// </summary>
        private bool IsSourceGroupContainsContact(int groupID)
        {
            if (dictGroupIDContacts == null)
            {
                dictGroupIDContacts = new Dictionary<int, bool>();
            }

            if (dictGroupIDContacts.ContainsKey(groupID))
                return dictGroupIDContacts[groupID];

            foreach (IContact contact in sourceDevice.ContactManager.Contacts)
            {
                if (contact.Groups.Contains(groupID))
                {
                    dictGroupIDContacts.Add(groupID, true);
                    return true;
                }
            }
            dictGroupIDContacts.Add(groupID, false);
            return false;
        }

        /// <summary>
        /// Treats two contacts as the same person when their names agree under any of several
        /// orderings, after null becomes empty and runs of spaces are removed. Comparisons use ==
        /// and are case-sensitive. Because the full-name test comes first, two contacts whose
        /// FullName values are both empty count as equal regardless of their other name parts.
        /// </summary>
        bool ContactNameEquals(IContact contact1, IContact contact2)
        {
            bool isEqual = false;
            
            string fullName1 = string.IsNullOrEmpty(contact1.FullName) ? (string.Empty) : (contact1.FullName);
            string fullName2 = string.IsNullOrEmpty(contact2.FullName) ? (string.Empty) : (contact2.FullName);
            string familyName1 = string.IsNullOrEmpty(contact1.FamilyName) ? (string.Empty) : (contact1.FamilyName);
            string familyName2 = string.IsNullOrEmpty(contact2.FamilyName) ? (string.Empty) : (contact2.FamilyName);
            string middleName1 = string.IsNullOrEmpty(contact1.MiddleName) ? (string.Empty) : (contact1.MiddleName);
            string middleName2 = string.IsNullOrEmpty(contact2.MiddleName) ? (string.Empty) : (contact2.MiddleName);
            string givenName1 = string.IsNullOrEmpty(contact1.GivenName) ? (string.Empty) : (contact1.GivenName);
            string givenName2 = string.IsNullOrEmpty(contact2.GivenName) ? (string.Empty) : (contact2.GivenName);

            // Only space characters are removed: "Mary  Ann" becomes "MaryAnn", while tabs and
            // other whitespace remain.
            fullName1 = Regex.Replace(fullName1, " +", "");
            fullName2 = Regex.Replace(fullName2, " +", "");
            familyName1 = Regex.Replace(familyName1, " +", "");
            familyName2 = Regex.Replace(familyName2, " +", "");
            middleName1 = Regex.Replace(middleName1, " +", "");
            middleName2 = Regex.Replace(middleName2, " +", "");
            givenName1 = Regex.Replace(givenName1, " +", "");
            givenName2 = Regex.Replace(givenName2, " +", "");

            // Checks run in order and the first hit wins; each later branch covers name parts
            // stored in a different order.
            if (fullName1 == fullName2)		//same name
            {
                isEqual = true;
            }
            else if (familyName1 == familyName2 && middleName1 == middleName2 && givenName1 == givenName2)//same name
            {
                isEqual = true;
            }
            else if (familyName1 == givenName2 && middleName1 == middleName2 && givenName1 == familyName2)
            {
                isEqual = true;
            }
            else if (givenName1 + middleName1 + familyName1 == givenName2 + middleName2 + familyName2)
            {
                isEqual = true;
            }
            else if (givenName1 + middleName1 + familyName1 == familyName2 + middleName2 + givenName2)
            {
                isEqual = true;
            }
            else if (familyName1 + middleName1 + givenName1 == familyName2 + middleName2 + givenName2)
            {
                isEqual = true;
            }
            else if (familyName1 + middleName1 + givenName1 == givenName2 + middleName2 + familyName2)
            {
                isEqual = true;
            }

            return isEqual;
        }
		
		/// <summary>
		/// True when neither contact has phone numbers, or when any source number equals any
		/// destination number after spaces and hyphens are removed ("12-34 56" becomes "123456").
		/// When only one side has numbers, the answer is false.
		/// </summary>
		bool IsSameNumbers(IContact sContact, IContact destContact)
		{
			if(sContact.PhoneNumbers.Count == 0 && destContact.PhoneNumbers.Count == 0)
            {
                return true;
            }
			
			foreach(IContactNormalProperty sPN in sContact.PhoneNumbers)
			{
				string sPNValue = (string.IsNullOrEmpty( sPN.Value ) ? (string.Empty) : Regex.Replace(sPN.Value, @"[ -]", string.Empty));
				
				foreach(IContactNormalProperty destPN in destContact.PhoneNumbers)
				{
					string destPNValue = (string.IsNullOrEmpty( destPN.Value ) ? (string.Empty) : Regex.Replace(destPN.Value, @"[ -]", string.Empty));
					
					if (TransferUtils.SameText(sPNValue, destPNValue))
					{
						return true;
					}
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Same rule as IsSameNumbers applied to emails, but values are compared as stored, with no
		/// characters removed.
		/// </summary>
		bool IsSameEmails(IContact sContact, IContact destContact)
		{
			if(sContact.Emails.Count == 0 && destContact.Emails.Count == 0)
            {
                return true;
            }
			
			foreach(IContactNormalProperty sEmail in sContact.Emails)
			{
				foreach(IContactNormalProperty destEmail in destContact.Emails)
				{
					if (TransferUtils.SameText(sEmail.Value, destEmail.Value))
					{
						return true;
					}
				}
			}
			return false;
		}
		
		/// <summary>
		/// find Same Contact,
		/// </summary>
		bool FindSameContact(IContact sContact, IContactList tContactData, out IContact targetContact)
		{
			// Returns the first destination contact, in list order, whose name matches and which
			// also passes both the number and the email test. Since both tests accept two empty
			// lists, a same-named pair without numbers and emails matches. targetContact is null
			// when nothing matches.
			foreach (IContact destContact in tContactData)
			{
                bool isSameName = ContactNameEquals(sContact, destContact);

                if(isSameName)
                {
                    bool isSameNumbers = IsSameNumbers(sContact, destContact);
                    bool isSameEmails = IsSameEmails(sContact, destContact);
                    if (isSameName)//name
                    {
                        if (isSameNumbers)
                        {
                            if (isSameEmails)
                            {
                                targetContact = destContact;
                                return true;
                            }
                        }
                    }
                }
			}
			
			targetContact = null;
			return false;
		}
        

        /// <summary>
        /// Processes SubItems one by one: a matching destination contact gets groups and merged
        /// fields inside BeginEdit and EndEdit, otherwise a new contact is created and filled. The
        /// contact is saved only if its ItemState changed. An exception in one contact is logged,
        /// marks that item Failed and the loop continues. On cancellation it returns before
        /// StepState reaches Finish.
        /// </summary>
        private void TransferContact()
        {
            StepState = StepStates.Start;
            IContactList sContactData = sourceDevice.ContactManager.Contacts;
            IContactList tContactData = destDevice.ContactManager.Contacts;

            IContactGroupList destGroups = destDevice.ContactManager.Groups;

            MobileSyncMethods destSyncMethods = tContactData.SupportSyncMethods;
            foreach (TransferItem item in SubItems)
            {
                if (rootTask.IsCanceled)
                    return;

                IContact sContact = (IContact)item.TransferObject;

                // curItem is set before the save because OnSaveContact and OnSaveProgress update
                // whichever item it points to.
                curItem = item;

                curItem.Step = DetialStepStates.Start;

                IContact targetContact = null;
                try
                {
                    // Groups are set before the fields so the contact's group list is part of the
                    // same edit session and the same save.
                    if (FindSameContact(sContact, tContactData, out targetContact))
                    {
                        targetContact.BeginEdit();

                        ProcessContactGroup(sContact, targetContact);
						
						MergeContacts(targetContact, sContact);
						
                        targetContact.EndEdit();
                    }
                    else
                    {
                        // The new contact is created from the name parts; all other fields and
                        // lists are copied by the calls below.
                        targetContact = tContactData.Add(sContact.GivenName, sContact.MiddleName, sContact.FamilyName);

                        ProcessContactGroup(sContact, targetContact);

                        TransferRowToContact(sContact, targetContact);

                        TransferRowToPhoneNumbers(sContact.PhoneNumbers, targetContact);

                        TransferRowToAddress(sContact.Addresses, targetContact);

                        TransferRowToOrg(sContact.Organizations, targetContact);

                        TransferRowToIM(sContact.IMAddresses, targetContact);

                        TransferRowToEmails(sContact.Emails, targetContact);

                        TransferRowToWeb(sContact.Websites, targetContact);

                        TransferRowToDate(sContact.Dates, targetContact);

                        TransferRowToNickName(sContact.NickNames, targetContact);

                        TransferRowToNote(sContact.Notes, targetContact);

                        TransferRowToSip(sContact.Sips, targetContact);
                    }

                    PhoneTransferTrace.Log("[PT] TransferContact: tContact.Save");

                    bool isDone = true;
                    // A merge that changed nothing leaves ItemState Unchanged, so no save is
                    // issued and transedCount is not incremented.
                    if (targetContact.ItemState != DataItemState.Unchanged)
                    {
                        // OnSaveContact sets the item's final step from the save result; the loop
                        // blocks in WaitDone until the save finishes.
                        curTask = targetContact.Save(OnSaveContact, null);
                        if (curTask != null)
                        {
                            curTask.ProgressChanged += OnSaveProgress;
                            isDone = curTask.WaitDone();
                            curTask = null;
                        }
                        // Counts contacts submitted for saving, whether or not the save succeeded.
                        transedCount++;
                    }

                    // Progress advances by one per item whether the contact was saved, left
                    // unchanged, or failed in the catch below.
                    ShowProgressStep(1);
                }
                catch (Exception ex)
                {
                    ShowProgressStep(1);
                    curItem.Step = DetialStepStates.Failed;
                    PhoneTransferTrace.Log(string.Format("Transfer Contact {0} error: ", sContact.FullName) + ex.Message);
                    PhoneTransferTrace.Log(ex.StackTrace);
                }
            }
            StepState = StepStates.Finish;
        }

        /// <summary>
        /// Re-raises the save progress with this item as sender and curItem as the user state, so
        /// listeners can tell which contact is being saved.
        /// </summary>
        protected override void OnSaveProgress(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            base.OnSaveProgress(this, new System.ComponentModel.ProgressChangedEventArgs(e.ProgressPercentage, curItem));
        }

        /// <summary>
        /// Maps the save result onto the current item: Success becomes Finish, Cancelled becomes
        /// Cancelled, and any other result becomes Failed.
        /// </summary>
        private void OnSaveContact(object sender, SyncCompletedEventArgs e)
        {
            switch (e.Result)
            {
                case SyncResult.Success:
                    curItem.Step = DetialStepStates.Finish;
                    break;
                case SyncResult.Cancelled:
                    curItem.Step = DetialStepStates.Cancelled;
                    break;
                default:
                    curItem.Step = DetialStepStates.Failed;
                    break;
            }
        }
		
		/// <summary>
		/// Merges source data into an existing destination contact without deleting anything: list
		/// properties add missing values and relabel matching ones, and scalar fields are
		/// overwritten only as each helper allows. The name and time fields are handled last in
		/// MergeName.
		/// </summary>
		private void MergeContacts(IContact destContact, IContact srcContact)
		{
			//src->phone
			MergePhoneNumber(srcContact, destContact);
			
			//src->mail
			MergeEmail(srcContact, destContact);

            //MergeIM
            MergeIM(srcContact, destContact);

			//Date
			MergeDate(srcContact, destContact);
			
			//Address
			MergeAddress(srcContact, destContact);
			
			//Organization
			MergeOrganization(srcContact, destContact);
			//Website
			MergeWebSite(srcContact, destContact);

            MergeSip(srcContact, destContact);

			//note
			MergeNote(srcContact, destContact);
			//Picture
			MergePicture(srcContact, destContact);
			//Nickname
			MergeNickName(srcContact, destContact);
			//Name
			MergeName(srcContact, destContact);
			
		}

		/// <summary>
		/// CreateTime, ModifyTime and Favorited are copied unconditionally; the other string fields
		/// only when the source value is non-empty, so an empty source never erases destination
		/// data. GivenName and FamilyName are not changed, since the match was made on them.
		/// </summary>
		private void MergeName(IContact srcContact, IContact destContact)
		{
			destContact.CreateTime = srcContact.CreateTime;
            destContact.ModifyTime = srcContact.ModifyTime;
			if(!string.IsNullOrEmpty( srcContact.FamilyPronunciation ))
			{
				destContact.FamilyPronunciation = srcContact.FamilyPronunciation;
			}
			destContact.Favorited = srcContact.Favorited;
			if(!string.IsNullOrEmpty( srcContact.GivenPronunciation ))
			{
				destContact.GivenPronunciation = srcContact.GivenPronunciation;
			}
			if(!string.IsNullOrEmpty( srcContact.MiddlePronunciation ))
			{
				destContact.MiddlePronunciation = srcContact.MiddlePronunciation;
			}
			if(!string.IsNullOrEmpty( srcContact.MiddleName ))
			{
				destContact.MiddleName = srcContact.MiddleName;
			}
			if(!string.IsNullOrEmpty( srcContact.RingTone ))
			{
				destContact.RingTone = srcContact.RingTone;
			}
			if(!string.IsNullOrEmpty( srcContact.Suffix ))
			{
				destContact.Suffix = srcContact.Suffix;
			}
			if(!string.IsNullOrEmpty( srcContact.Prefix ))
			{
				destContact.Prefix = srcContact.Prefix;
			}
		}
		
		/// <summary>
		/// Case-insensitive ordinal test for whether any entry in the list has exactly this value.
		/// </summary>
		bool PropExists(IContactStringPropertyList list, string value)
		{
			foreach(IContactStringProperty prop in list)
			{
				if( string.Equals( prop.Value, value, StringComparison.OrdinalIgnoreCase ) )
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Looks only at the first entry of the list: prop is set to it, and the result is true if
		/// its value is non-empty and ends with the given text. For an empty list prop stays null
		/// and the result is false. Example: first note "call later" + newline + "bring book" with
		/// text "bring book" returns true.
		/// </summary>
		bool FindProp(IContactStringPropertyList list, string note, out IContactStringProperty prop)
		{
			prop = null;
			foreach(IContactStringProperty evalProp in list)
			{
				string value = evalProp.Value;
				
				prop = evalProp;
				
				// Returning inside the loop ends it after one element; EndsWith here uses the
				// default culture-sensitive comparison.
				return !string.IsNullOrEmpty(value) && value.EndsWith(note);
			}
			
			return false;
		}
		
		/// <summary>
		/// Adds each non-deleted, non-empty source nickname. With MultiNickNames on the
		/// destination, a nickname is added unless an equal one exists (ignoring case). Without it,
		/// the first destination nickname is treated as the only slot: the source value is appended
		/// after a newline unless that slot already ends with it, and a new entry is added only
		/// when the list is empty.
		/// </summary>
		private void MergeNickName(IContact srcContact, IContact destContact)
		{
            foreach (IContactStringProperty sNote in srcContact.NickNames)
            {
                if (sNote.ItemState != DataItemState.Deleted && !string.IsNullOrEmpty(sNote.Value))
                {
                    if ((destCapacitabibities & ContactCapacitabilities.MultiNickNames) == ContactCapacitabilities.MultiNickNames)
                    {
                        if (!PropExists(destContact.NickNames, sNote.Value))
                        {
                            destContact.NickNames.Add(sNote.Value);
                        }
                    }
                    else
                    {
                        IContactStringProperty evalProp;
                        if (!FindProp(destContact.NickNames, sNote.Value, out evalProp))
                        {
                            if (evalProp != null)
                            {
                                evalProp.BeginEdit();
                                evalProp.Value += Environment.NewLine + sNote.Value;
                                evalProp.EndEdit();
                            }
                            else
                                destContact.NickNames.Add(sNote.Value);
                        }
                    }
                }
            }
		}
		
		/// <summary>
		/// Picture is overwritten when the source has one, while PictureData is copied only when
		/// the destination has no image data, so an existing destination image is kept.
		/// </summary>
		private void MergePicture(IContact srcContact, IContact destContact)
		{
			if(!string.IsNullOrEmpty( srcContact.Picture ))
			{
				destContact.Picture = srcContact.Picture;
			}
			if(srcContact.PictureData != null && srcContact.PictureData.Length > 0)
			{
				if(destContact.PictureData == null || destContact.PictureData.Length == 0)
				{
					destContact.PictureData = srcContact.PictureData;
				}
			}
		}
		
		/// <summary>
		/// For each non-deleted source number with a value, the destination is searched for the
		/// same number after removing spaces and hyphens. A match only has its label replaced by
		/// the converted source label if they differ; otherwise the number is added with its
		/// original, unstripped value. Source numbers with empty values are skipped.
		/// </summary>
		private void MergePhoneNumber(IContact srcContact, IContact destContact)
		{
            foreach (IContactNormalProperty sPN in srcContact.PhoneNumbers)
            {
                if (sPN.ItemState != DataItemState.Deleted)
                {
                    bool isFind = false;

                    // The label is mapped to the destination's label ID or name; for example a
                    // source label that resolves to a destination preset becomes that preset's ID
                    // as text.
                    string itemName = ConvertLabel(sourceDevice, sPN.Name, destDevice, PropertyLabelType.Number);
                    if (!string.IsNullOrEmpty(sPN.Value))
                    {
                        string sPNValue = Regex.Replace(sPN.Value, @"[ -]", string.Empty);
                        foreach (IContactNormalProperty destPN in destContact.PhoneNumbers)
                        {
                            string destPNValue = (string.IsNullOrEmpty(destPN.Value) ? (string.Empty) : Regex.Replace(destPN.Value, @"[ -]", string.Empty));

                            if (TransferUtils.SameText(sPNValue, destPNValue))
                            {
                                isFind = true;

                                if (!TransferUtils.SameText(itemName, destPN.Name))
                                {
                                    destPN.BeginEdit();

                                    destPN.Name = itemName;

                                    destPN.EndEdit();
                                }
                                break;
                            }

                        }

                        if (!isFind)
                        {
                            destContact.PhoneNumbers.Add(itemName, sPN.Value);
                        }
                    }

                }
            }
		}

        /// <summary>
        /// Same algorithm as MergePhoneNumber applied to SIP entries: values are compared after
        /// removing spaces and hyphens, matches are relabeled and missing values are added.
        /// </summary>
        private void MergeSip(IContact srcContact, IContact destContact)
        {
            foreach (IContactNormalProperty src in srcContact.Sips)
            {
                if (src.ItemState != DataItemState.Deleted)
                {
                    bool isFind = false;

                    string itemName = ConvertLabel(sourceDevice, src.Name, destDevice, PropertyLabelType.Number);
                    if (!string.IsNullOrEmpty(src.Value))
                    {
                        string value = Regex.Replace(src.Value, @"[ -]", string.Empty);
                        foreach (IContactNormalProperty dest in destContact.Sips)
                        {
                            string destValue = (string.IsNullOrEmpty(dest.Value) ? (string.Empty) : Regex.Replace(dest.Value, @"[ -]", string.Empty));

                            if (TransferUtils.SameText(value, destValue))
                            {
                                isFind = true;

                                if (!TransferUtils.SameText(itemName, dest.Name))
                                {
                                    dest.BeginEdit();

                                    dest.Name = itemName;

                                    dest.EndEdit();
                                }
                                break;
                            }

                        }

                        if (!isFind)
                        {
                            destContact.Sips.Add(itemName, src.Value);
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Same pattern as MergePhoneNumber for emails, except that values are compared as stored
		/// through SameText, with no characters stripped.
		/// </summary>
		private void MergeEmail(IContact srcContact, IContact destContact)
		{
            foreach (IContactNormalProperty src in srcContact.Emails)
            {
                if (src.ItemState != DataItemState.Deleted)
                {
                    bool isFind = false;

                    string itemName = ConvertLabel(sourceDevice, src.Name, destDevice, PropertyLabelType.Email);
                    if (!string.IsNullOrEmpty(src.Value))
                    {
                        foreach (IContactNormalProperty dest in destContact.Emails)
                        {
                            if (TransferUtils.SameText(src.Value, dest.Value))
                            {
                                isFind = true;

                                if (!TransferUtils.SameText(itemName, dest.Name))
                                {
                                    dest.BeginEdit();

                                    dest.Name = itemName;

                                    dest.EndEdit();
                                }
                                break;
                            }

                        }

                        if (!isFind)
                        {
                            destContact.Emails.Add(itemName, src.Value);
                        }
                    }
                }
            }
		}
		
        /// <summary>
        /// Same pattern as MergeEmail for instant-messaging addresses: equal values are relabeled,
        /// missing ones are added with label and value.
        /// </summary>
        private void MergeIM(IContact srcContact, IContact destContact)
        {
            foreach (IContactNormalProperty src in srcContact.IMAddresses)
            {
                if (src.ItemState != DataItemState.Deleted)
                {
                    bool isFind = false;

                    string itemName = ConvertLabel(sourceDevice, src.Name, destDevice, PropertyLabelType.Im);
                    if (!string.IsNullOrEmpty(src.Value))
                    {
                        foreach (IContactNormalProperty dest in destContact.IMAddresses)
                        {
                            if (TransferUtils.SameText(src.Value, dest.Value))
                            {
                                isFind = true;

                                if (!TransferUtils.SameText(itemName, dest.Name))
                                {
                                    dest.BeginEdit();

                                    dest.Name = itemName;

                                    dest.EndEdit();
                                }
                                break;
                            }
                        }

                        if (!isFind)
                        {
                            destContact.IMAddresses.Add(itemName, src.Value);
                        }
                    }
                }
            }
        }

		/// <summary>
		/// A destination date matches when its calendar day equals the source day, ignoring time,
		/// and either its label equals the converted source label or both labels resolve to the
		/// same label name. For example a source birthday on 1990-05-01 10:00 matches a destination
		/// birthday on 1990-05-01 00:00, while an anniversary on that day does not and is added
		/// separately.
		/// </summary>
		private void MergeDate(IContact srcContact, IContact destContact)
        {
            foreach (IContactDateProperty src in srcContact.Dates)
            {
                if (src.ItemState != DataItemState.Deleted)
                {
                    bool isFind = false;
                    string typeName;
                    // This overload also returns the source label's name in typeName, which is
                    // empty when the label is not found in the source table.
                    string itemName = ConvertLabel(sourceDevice, src.Name, destDevice, PropertyLabelType.Dates, out typeName);
                    foreach (IContactDateProperty dest in destContact.Dates)
                    {
                        string destDateTypeId;
                        string destDateTypeName;
                        // The destination label is resolved on each pass so dates stored under
                        // differently spelled but equivalent labels still match by label name.
                        GetContactPropertyType(dest.Name, destDevice, PropertyLabelType.Dates, out destDateTypeId, out destDateTypeName);

                        DateTime srcDateTime = src.Value;
                        if (srcDateTime.Date == dest.Value.Date)
                        {
                            if (TransferUtils.SameText(itemName, dest.Name) || string.Equals(typeName, destDateTypeName, StringComparison.OrdinalIgnoreCase))
                            {
                                isFind = true;

                                if (!TransferUtils.SameText(itemName, dest.Name))
                                {
                                    dest.BeginEdit();
                                    dest.Name = itemName;
                                    dest.EndEdit();
                                }

                                break;
                            }
                        }
                    }

                    if (!isFind)
                    {
                        destContact.Dates.Add(itemName, src.Value);
                    }
                }
            }
        }

		/// <summary>
		/// An address matches when its street passes TransferUtils.SameTextStart and city,
		/// province, country, postal code and PO box all pass SameText. A match is only relabeled;
		/// otherwise a new address is added with the combined Address text and the six separate
		/// fields copied.
		/// </summary>
		private void MergeAddress(IContact srcContact, IContact destContact)
		{
            foreach (IAddressProperty src in srcContact.Addresses)
            {
                if (src.ItemState != DataItemState.Deleted)
                {
                    bool isFind = false;

                    string itemName = ConvertLabel(sourceDevice, src.Name, destDevice, PropertyLabelType.Address);

                    foreach (IAddressProperty dest in destContact.Addresses)
                    {
                        if (TransferUtils.SameTextStart(src.Street, dest.Street)
                            && TransferUtils.SameText(src.City, dest.City)
                            && TransferUtils.SameText(src.Province, dest.Province)
                            && TransferUtils.SameText(src.Country, dest.Country)
                            && TransferUtils.SameText(src.PostalCode, dest.PostalCode)
                            && TransferUtils.SameText(src.POBox, dest.POBox))
                        {
                            isFind = true;
                            if (!TransferUtils.SameText(itemName, dest.Name))
                            {
                                dest.BeginEdit();
                                dest.Name = itemName;
                                dest.EndEdit();
                            }

                            break;
                        }
                    }

                    if (!isFind)
                    {
                        IAddressProperty newAddr = destContact.Addresses.Add(itemName);

                        newAddr.Address = src.Address;
                        newAddr.Country = src.Country;
                        newAddr.Province = src.Province;
                        newAddr.City = src.City;
                        newAddr.Street = src.Street;
                        newAddr.PostalCode = src.PostalCode;
                        newAddr.POBox = src.POBox;
                    }
                }
            }
		}
		
		/// <summary>
		/// An organization matches only when company, title, department, job and office location
		/// all agree under SameText; matches are relabeled, otherwise a new entry is created with
		/// company and title and then given department, job and office location.
		/// </summary>
		private void MergeOrganization(IContact srcContact, IContact destContact)
		{
            foreach (IOrganizationProperty src in srcContact.Organizations)
            {
                if (src.ItemState != DataItemState.Deleted)
                {
                    bool isFind = false;

                    string itemName = ConvertLabel(sourceDevice, src.Name, destDevice, PropertyLabelType.Organization);
                    foreach (IOrganizationProperty dest in destContact.Organizations)
                    {
                        if (TransferUtils.SameText(src.Company, dest.Company)
                            && TransferUtils.SameText(src.Title, dest.Title)
                            && TransferUtils.SameText(src.Department, dest.Department)
                            && TransferUtils.SameText(src.Job, dest.Job)
                            && TransferUtils.SameText(src.OfficeLocation, dest.OfficeLocation))
                        {
                            isFind = true;

                            if (!TransferUtils.SameText(itemName, dest.Name))
                            {
                                dest.BeginEdit();
                                dest.Name = itemName;
                                dest.EndEdit();
                            }

                            break;
                        }
                    }

                    if (!isFind)
                    {
                        IOrganizationProperty newOrgProp = destContact.Organizations.Add(itemName, src.Company, src.Title);

                        newOrgProp.Department = src.Department;
                        newOrgProp.Job = src.Job;
                        newOrgProp.OfficeLocation = src.OfficeLocation;
                    }
                }
            }
		}
		
		/// <summary>
		/// Same pattern as MergeEmail for websites: non-deleted, non-empty values are compared as
		/// stored, relabeled on a match and added otherwise.
		/// </summary>
		private void MergeWebSite(IContact srcContact, IContact destContact)
		{
            foreach (IContactNormalProperty src in srcContact.Websites)
            {
                if (src.ItemState != DataItemState.Deleted)
                {
                    bool isFind = false;
                    string itemName = ConvertLabel(sourceDevice, src.Name, destDevice, PropertyLabelType.WebSites);
                    if (!string.IsNullOrEmpty(src.Value))
                    {
                        foreach (IContactNormalProperty dest in destContact.Websites)
                        {
                            if (TransferUtils.SameText(src.Value, dest.Value))
                            {
                                isFind = true;

                                if (!TransferUtils.SameText(itemName, dest.Name))
                                {
                                    dest.BeginEdit();
                                    dest.Name = itemName;
                                    dest.EndEdit();
                                }
                                break;
                            }
                        }

                        if (!isFind)
                        {
                            destContact.Websites.Add(itemName, src.Value);
                        }
                    }
                }
            }
		}
		
		/// <summary>
		/// Same logic as MergeNickName applied to notes, gated by the MultiNotes capability: with
		/// it, distinct notes are added; without it, the text is appended after a newline to the
		/// first destination note unless that note already ends with it.
		/// </summary>
		private void MergeNote(IContact srcContact, IContact destContact)
		{
            foreach (IContactStringProperty sNote in srcContact.Notes)
            {
                if (sNote.ItemState != DataItemState.Deleted && !string.IsNullOrEmpty(sNote.Value))
                {
                    if ((destCapacitabibities & ContactCapacitabilities.MultiNotes) == ContactCapacitabilities.MultiNotes)
                    {
                        if (!PropExists(destContact.Notes, sNote.Value))
                        {
                            destContact.Notes.Add(sNote.Value);
                        }
                    }
                    else
                    {
                        IContactStringProperty evalProp;
                        if (!FindProp(destContact.Notes, sNote.Value, out evalProp))
                        {
                            if (evalProp != null)
                            {
                                evalProp.BeginEdit();
                                evalProp.Value += Environment.NewLine + sNote.Value;
                                evalProp.EndEdit();
                            }
                            else
                                destContact.Notes.Add(sNote.Value);
                        }
                    }
                }
            }
		}
		

        /// <summary>
        /// Puts the destination contact into destination groups. A source contact without groups
        /// goes into the special group CreateSpecialGroupOnDestDevice made for its account, except
        /// Android "Local" contacts, which are left ungrouped. A contact with groups is added to
        /// each destination group that IsContactBelongsToGroup matches. Group IDs are added only if
        /// not already present, so rerunning this on a merged contact adds no duplicates.
        /// </summary>
        private void ProcessContactGroup(IContact sContact, IContact targetContact)
        {
            if (sContact.Groups.Count == 0)
            {
                if(sourceDevice.DeviceInfo.OSPlatform != DevicePlatform.Android
                     || !TransferUtils.SameText(sContact.Account, "Local"))
                {
                    string accountName;
                    string accountType;
                    GetTargetDefaultAccount(out accountName, out accountType);

                    // Must use the same test as CreateSpecialGroupOnDestDevice so the looked-up
                    // name equals the one that was created.
                    if (IsAnyAccountGroupContainsContacts(sContact.Account))
                    {
                        int groupID = -1;
                        string groupName = "Ungrouped";
                        //We should create the group first.
                        if (!string.IsNullOrEmpty(sContact.AccountType))
                        {
                            groupName = GroupNameConcatAccount(groupName, sContact.Account, sContact.AccountType);
                            groupID = GetGroupIDByName(groupName, accountName);
                            if (groupID > -1 && !targetContact.Groups.Contains(groupID))
                            {
                                targetContact.Groups.Add(groupID);
                            }
                        }
                    }
                    else
                    {
                        // When the account has no non-empty groups, the special group is named by
                        // the account type alone; -1 means it was not found and nothing is added.
                        int groupID = GetGroupIDByName(sContact.AccountType, accountName);
                        if (groupID > -1 && !targetContact.Groups.Contains(groupID))
                        {
                            targetContact.Groups.Add(groupID);
                        }
                    }
                }
            }
            else
            {
                //Set the destination groups.
                foreach (IContactGroupProperty group in sContact.Groups)
                {
                    foreach (IContactGroup targetGroup in destDevice.ContactManager.Groups)
                    {
                        if (IsContactBelongsToGroup(sContact, group, targetGroup))
                        {
                            int targetGroupId = targetGroup.Id;
                            if (!targetContact.Groups.Contains(targetGroupId))
                            {
                                targetContact.Groups.Add(targetGroupId);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only groups in the destination default account can match. Within it, a group matches by
        /// the same name for Android "Local" contacts, by the name of the source group with that
        /// ID, or by that name with the account type suffix. If the ID is unknown the name is empty
        /// and GroupNameConcatAccount returns the account type, so the account-named group can
        /// match.
        /// </summary>
        private bool IsContactBelongsToGroup(IContact sourceContact, IContactGroupProperty contactGroup, IContactGroup targetGroup)
        {
            string accountName;
            string accountType;
            GetTargetDefaultAccount(out accountName, out accountType);

            if (TransferUtils.SameText(targetGroup.AccountName, accountName))
            {
                if (sourceDevice.DeviceInfo.OSPlatform == DevicePlatform.Android
                    && TransferUtils.SameText(sourceContact.Account, "Local")
                    && TransferUtils.SameText(contactGroup.Name, targetGroup.Name))
                {
                    return true;
                }

                // Resolves the name through the source device's group list using the membership's
                // group ID.
                string oldGroupName = GetGroupNameById(sourceDevice, contactGroup.GroupId);
                if (TransferUtils.SameText(oldGroupName, targetGroup.Name))
                {
                    return true;
                }

                string accountGroupName = GroupNameConcatAccount(oldGroupName, sourceContact.Account, sourceContact.AccountType);
                if (TransferUtils.SameText(accountGroupName, targetGroup.Name))
                {
                    return true;
                }
            }

            return false;
        }
		
		/// <summary>
		/// Returns the ID of the first destination group with this name in this account, or -1 when
		/// there is none.
		/// </summary>
		int GetGroupIDByName(string groupName, string accountName)
		{
			foreach (IContactGroup targetGroup in destDevice.ContactManager.Groups)
			{
				if ( TransferUtils.SameText(targetGroup.Name, groupName) 
                    && TransferUtils.SameText(targetGroup.AccountName, accountName) )//We must consider account here. 2015-06-17
				{
					return targetGroup.Id;
				}
			}
			return -1;
		}
		
		/// <summary>
		/// Returns the name of the first group with this ID on the given device, or an empty string
		/// when none has it.
		/// </summary>
		string GetGroupNameById(IMobileDevice device, int groupId)
		{
			foreach(IContactGroup destGroup in device.ContactManager.Groups)
			{
				if(destGroup.Id == groupId)
				{
					return destGroup.Name;
				}
			}
			return string.Empty;
		}

        /// <summary>
        /// Picks the account that new destination groups and contacts are assigned to. Android
        /// destinations get the fixed pair "Local" and "iDevice". iOS destinations prefer the first
        /// account whose name contains "@", then fall back to the first account. Any other
        /// platform, or iOS with no accounts, yields empty strings and false. The result is
        /// recomputed on every call.
        /// </summary>
        private bool GetTargetDefaultAccount(out string accountName, out string accountType)
        {
            switch (destDevice.DeviceInfo.OSPlatform)
            {
                case DevicePlatform.Android://<---Must return here.
                    accountName = "Local";
                    accountType = "iDevice";
                    return true;
                case DevicePlatform.iOS:
                    foreach (IContactAccount account in destDevice.ContactManager.Accounts)
                    {
                        // The first account with "@" in its name is taken in list order, ahead of
                        // the first account in the list.
                        if (account.Name.Contains("@"))
                        {
                            accountName = account.Name;
                            accountType = account.Type;
                            return true;
                        }
                    }

                    if (destDevice.ContactManager.Accounts.Count > 0)
                    {
                        IContactAccount defaultAccount = destDevice.ContactManager.Accounts[0];
                        accountName = defaultAccount.Name;
                        accountType = defaultAccount.Type;

                        return true;
                    }

                    break;
            }

            accountName = string.Empty;
            accountType = string.Empty;
            return false;
        }

        /// <summary>
        /// Adds every SIP entry of the source to the new contact with its label converted for the
        /// destination; ItemState is not checked here.
        /// </summary>
        private void TransferRowToSip(IContactNormalPropertyList sSips, IContact tContact)
        {
            foreach (IContactNormalProperty sPN in sSips)
            {
                string itemName = ConvertLabel(sourceDevice, sPN.Name, destDevice, PropertyLabelType.SipAddress);

                IContactNormalProperty destPN = tContact.Sips.Add(itemName, sPN.Value);
            }
        }
		
		/// <summary>
		/// Copies each source address as a new destination address with converted label and all
		/// separate fields. A Windows source is special: toward iOS a second address is added whose
		/// Street holds the combined Address text; toward Android that text replaces ExtendedData
		/// and a null PostalCode is filled from POBox. Toward other platforms the combined Address
		/// is not copied; non-Windows sources copy it directly.
		/// </summary>
		private void TransferRowToAddress(IContactAddressPropertyList sAddresses, IContact tContact)
		{
            foreach (IAddressProperty sAddr in sAddresses)
            {
                string itemName = ConvertLabel(sourceDevice, sAddr.Name, destDevice, PropertyLabelType.Address);
                IAddressProperty destAddr = tContact.Addresses.Add(itemName);

                destAddr.City = sAddr.City;
                destAddr.Country = sAddr.Country;
                destAddr.POBox = sAddr.POBox;
                destAddr.PostalCode = sAddr.PostalCode;
                destAddr.Province = sAddr.Province;
                destAddr.Street = sAddr.Street;

                destAddr.ExtendedData = sAddr.ExtendedData;

                if (sourceDevice.DeviceInfo.OSPlatform == DevicePlatform.Windows)
                {
                    if (destDevice.DeviceInfo.OSPlatform == DevicePlatform.iOS)
                    {
                        if (!string.IsNullOrEmpty(sAddr.Address))
                        {
                            string windows_name = ConvertLabel(sourceDevice, sAddr.Name, destDevice, PropertyLabelType.Address);

                            IAddressProperty ios_addr = tContact.Addresses.Add(windows_name);
                            ios_addr.Street = sAddr.Address;
                        }
                    }
                    else if (destDevice.DeviceInfo.OSPlatform == DevicePlatform.Android)
                    {
                        // This overwrites the ExtendedData copied above with the Windows combined
                        // address text.
                        destAddr.ExtendedData = sAddr.Address;
                        if (sAddr.PostalCode == null)
                        {
                            destAddr.PostalCode = sAddr.POBox;
                        }
                    }
                }
                else
                {
                    destAddr.Address = sAddr.Address;
                }
            }
		}
		
		/// <summary>
		/// Adds each non-deleted source number with its converted label and carries over the
		/// Primary flag.
		/// </summary>
		private void TransferRowToPhoneNumbers(IContactNormalPropertyList sPhones, IContact tContact)
		{
            foreach (IContactNormalProperty sPN in sPhones)
            {
                if (sPN.ItemState == DataItemState.Deleted )
                    continue;

                string itemName = ConvertLabel(sourceDevice, sPN.Name, destDevice, PropertyLabelType.Number);
                IContactNormalProperty destPN = tContact.PhoneNumbers.Add(itemName, sPN.Value);
                destPN.Primary = sPN.Primary;
            }
		}

		/// <summary>
		/// Copies non-deleted organizations and rewrites title and job for two platform pairs.
		/// Windows to iOS: Title "Engineer" and Job "QA" become Job and Title "Engineer(QA)". iOS
		/// to Windows: Title "Manager" and Job "Sales" become Job "Manager(Sales)" with Title
		/// cleared; a null Title with Job "Sales" gives "(Sales)", since concatenating null yields
		/// an empty string.
		/// </summary>
		private void TransferRowToOrg(IContactOrganizationPropertyList sOrgs, IContact tContact)
		{
			bool isWinPhone2Ios = (sourceDevice.DeviceInfo.OSPlatform == DevicePlatform.Windows && destDevice.DeviceInfo.OSPlatform == DevicePlatform.iOS );
            foreach (IOrganizationProperty sOrg in sOrgs)
            {
                if (sOrg.ItemState != DataItemState.Deleted)
                {
                    string itemName = ConvertLabel(sourceDevice, sOrg.Name, destDevice, PropertyLabelType.Organization);
                    IOrganizationProperty orgProp = tContact.Organizations.Add(itemName, sOrg.Company, sOrg.Title);

                    orgProp.Symbol = sOrg.Symbol;
                    if (isWinPhone2Ios && !string.IsNullOrEmpty(sOrg.Title) && !string.IsNullOrEmpty(sOrg.Job))
                    {
                        orgProp.Job = string.Format("{0}({1})", sOrg.Title, sOrg.Job);
                    }
                    else
                        orgProp.Job = sOrg.Job;

                    // For Windows to iOS the title is always replaced by the job text computed
                    // just above, even when that came straight from the source job.
                    if (isWinPhone2Ios)
                    {
                        orgProp.Title = orgProp.Job;
                    }

                    if (sourceDevice.DeviceInfo.OSPlatform == DevicePlatform.iOS
                        && destDevice.DeviceInfo.OSPlatform == DevicePlatform.Windows)
                    {
                        orgProp.Job = sOrg.Title;
                        if (!string.IsNullOrEmpty(sOrg.Job))
                        {
                            orgProp.Job += "(" + sOrg.Job + ")";
                        }

                        // Title is cleared only when the combined job text is non-empty, so an
                        // entry with neither value keeps its original title.
                        if (!string.IsNullOrEmpty(orgProp.Job))
                        {
                            orgProp.Title = null;
                        }
                    }

                    orgProp.CompanyPronunciation = sOrg.CompanyPronunciation;
                    orgProp.Department = sOrg.Department;
                    orgProp.OfficeLocation = sOrg.OfficeLocation;
                }
            }
		}

		/// <summary>
		/// Adds each non-deleted instant-messaging address with converted label and copies its
		/// service provider.
		/// </summary>
		private void TransferRowToIM(IContactIMPropertyList sIMs, IContact tContact)
		{
            foreach (IContactIMProperty sIM in sIMs)
            {
                if (sIM.ItemState == DataItemState.Deleted)
                    continue;

                string itemName = ConvertLabel(sourceDevice, sIM.Name, destDevice, PropertyLabelType.Im);
                IContactIMProperty imProp = tContact.IMAddresses.Add(itemName, sIM.Value);
                imProp.ServiceProvider = sIM.ServiceProvider;
            }
		}
		
		/// <summary>
		/// Adds each non-deleted email with converted label and carries over the Primary flag.
		/// </summary>
		private void TransferRowToEmails(IContactNormalPropertyList sEmails, IContact tContact)
		{
            foreach (IContactNormalProperty sEmail in sEmails)
            {
                if (sEmail.ItemState == DataItemState.Deleted)
                    continue;

                string itemName = ConvertLabel(sourceDevice, sEmail.Name, destDevice, PropertyLabelType.Email);

                IContactNormalProperty destmail = tContact.Emails.Add(itemName, sEmail.Value);
                destmail.Primary = sEmail.Primary;
            }
		}
		
		/// <summary>
		/// Adds each non-deleted website with its label converted for the destination.
		/// </summary>
		private void TransferRowToWeb(IContactNormalPropertyList sWebSites, IContact tContact)
		{
            foreach (IContactNormalProperty sWeb in sWebSites)
            {
                if (sWeb.ItemState == DataItemState.Deleted)
                    continue;

                string itemName = ConvertLabel(sourceDevice, sWeb.Name, destDevice, PropertyLabelType.WebSites);
                IContactNormalProperty webSite = tContact.Websites.Add(itemName, sWeb.Value);
            }
		}
		
		/// <summary>
		/// Adds each non-deleted date with converted label; the value goes through
		/// Convert.ToDateTime before it is stored.
		/// </summary>
		private void TransferRowToDate(IContactDatePropertyList sDates, IContact tContact)
		{
            foreach (IContactDateProperty sDate in sDates)
            {
                if (sDate.ItemState == DataItemState.Deleted)
                    continue;

                string itemName = ConvertLabel(sourceDevice, sDate.Name, destDevice, PropertyLabelType.Dates);
                IContactDateProperty formatedDate = tContact.Dates.Add(itemName, Convert.ToDateTime(sDate.Value));
            }
		}
		
		/// <summary>
		/// Adds every non-deleted nickname as is, including empty values, since there is no label
		/// to convert.
		/// </summary>
		private void TransferRowToNickName(IContactStringPropertyList sNicks, IContact tContact)
		{
            foreach (IContactStringProperty sNick in sNicks)
            {
                if (sNick.ItemState == DataItemState.Deleted)
                    continue;

                IContactStringProperty newNick = tContact.NickNames.Add(sNick.Value);
            }
		}
		
		/// <summary>
		/// Adds every non-deleted note as is, including empty values.
		/// </summary>
		private void TransferRowToNote(IContactStringPropertyList sNotes, IContact tContact)
		{
            foreach (IContactStringProperty sNote in sNotes)
            {
                if (sNote.ItemState == DataItemState.Deleted)
                    continue;

                IContactStringProperty note = tContact.Notes.Add(sNote.Value);
            }
		}
		
		/// <summary>
		/// Fills the scalar fields of a newly created contact: account and account type come from
		/// the destination default account (empty strings when it cannot be determined), and the
		/// remaining fields are copied from the source unconditionally, nulls included.
		/// </summary>
		private void TransferRowToContact(IContact sContact, IContact dContact)
		{
            string accountName;
            string accountType;
            GetTargetDefaultAccount(out accountName, out accountType);

            dContact.Account = accountName;
            dContact.AccountType = accountType;
			dContact.CreateTime = sContact.CreateTime;
			dContact.FamilyPronunciation = sContact.FamilyPronunciation;
			dContact.Favorited = sContact.Favorited;
			dContact.GivenPronunciation = sContact.GivenPronunciation;
			dContact.MiddlePronunciation = sContact.MiddlePronunciation;
			dContact.MiddleName = sContact.MiddleName;
			dContact.ModifyTime = sContact.ModifyTime;
			dContact.Picture = sContact.Picture;
			dContact.PictureData = sContact.PictureData;
			dContact.RingTone = sContact.RingTone;
			dContact.Suffix = sContact.Suffix;
			dContact.Prefix = sContact.Prefix; 
		}

		/// <summary>
		/// Maps a source label value to the destination's form: it is resolved in the source label
		/// table, and if found, converted to the destination's ID or name; otherwise the value is
		/// returned unchanged. The lookups use the fields this.sourceDevice and this.destDevice,
		/// not the parameters with the same names.
		/// </summary>
		private string ConvertLabel(IMobileDevice sourceDevice, string value, IMobileDevice destDevice, PropertyLabelType labelType)
		{
			string type, name;
			if(GetContactPropertyType(value, this.sourceDevice, labelType, out type, out name))
			{
				return GetContactLabelTypeID(type, name, this.destDevice, labelType);
			}
			else
			{
				return value;
			}
		}
		
		/// <summary>
		/// Same mapping as the overload above, additionally returning the source label's name in
		/// labelName, which is empty when the label is not found.
		/// </summary>
		private string ConvertLabel(IMobileDevice sourceDevice, string value, IMobileDevice destDevice, PropertyLabelType labelType, out string labelName)
		{
			string type;
			if(GetContactPropertyType(value, this.sourceDevice, labelType, out type, out labelName))
			{
				return GetContactLabelTypeID(type, labelName, this.destDevice, labelType);
			}
			else
			{
				return value;
			}
		}		
	
		/// <summary>
		/// Resolves a stored label value on the device: numeric text such as "3" is looked up by
		/// ID, anything else by name. A numeric value that is not found does not fall back to a
		/// name lookup. On failure both outputs are empty strings and the result is false.
		/// </summary>
		private bool GetContactPropertyType(string value, IMobileDevice device, PropertyLabelType labelType, out string name, out string labelName)
		{
			int propId;
			if(int.TryParse(value, out propId))
			{
				IContactPropertyLabel l = device.ContactManager.Labels.Find(propId, labelType);
				if(l != null)
				{
					name = l.Name;
					labelName = l.LabelName;
					return true;
				}
			}
			else
			{
				IContactPropertyLabel l = device.ContactManager.Labels.Find(value, labelType);
				if(l != null)
				{
					name = l.Name;
					labelName = l.LabelName;
					return true;
				}
			}
			
			name = string.Empty;
			labelName = string.Empty;
			
			return false;
			
		}
		
		/// <summary>
		/// Scans the device's labels of this type for the first whose LabelName or Name equals the
		/// given ones, ignoring case. A preset label returns its ID as text, for example "2". A
		/// custom label returns its LabelName only if that differs exactly from its Name; otherwise
		/// scanning continues. With no result, labelName is returned, or name when labelName is
		/// empty.
		/// </summary>
		private string GetContactLabelTypeID(string name, string labelName, IMobileDevice device, PropertyLabelType labelType)
		{			
			IContactPropertyLabel[] labels = device.ContactManager.Labels.GetLabels(labelType);
			if(labels != null)
			{
				foreach(IContactPropertyLabel l in labels)
				{
					if(string.Compare(l.LabelName, labelName, true) == 0 || string.Compare(l.Name, name, true) == 0)
					{
						if(l.Kind == PropertyLabelKind.Preset)
						{
							return l.Id.ToString();
						}
						else
						{
							if(!string.Equals( l.Name, l.LabelName ))
							{
								return l.LabelName;
							}
						}
					}
				}
			}
			
			return string.IsNullOrEmpty(labelName) ? name : labelName;
		}

        /// <summary>
        /// Membership caches over the source device: per account whether it owns contacts, per
        /// group ID whether the group has members, and per account whether any of its groups has
        /// members.
        /// </summary>
        private Dictionary<string, bool> dictAccountContacts;
        private Dictionary<int, bool> dictGroupIDContacts;
        private Dictionary<string, bool> dictAccountGroups;

        #endregion


        #endregion
        /// <summary>
        /// The item currently being saved, shared between TransferContact and the save callbacks;
        /// it is null until the first contact is processed.
        /// </summary>
        private TransferItem curItem;

		/// <summary>
		/// Destination contact capabilities captured in the constructor; MergeNote and
		/// MergeNickName read it.
		/// </summary>
		private ContactCapacitabilities destCapacitabibities;

        /// <summary>
        /// Number of contacts submitted for saving in this run; reset in the constructor and
        /// incremented only when a contact had changes.
        /// </summary>
        private int transedCount;
    }
}
