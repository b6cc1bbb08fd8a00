/*
 * Keeps in-memory lists of a device's contacts, contact groups and contact accounts, filled from
 * IQ responses on the device session and written back through per-item save tasks. Each list
 * tracks a SyncState that a load sets to Loading, its response handler sets to Loaded or Error,
 * and a save sets to Saving. Contact loading depends on the group list: on the first contact page
 * the group dictionary is rebuilt and member counts reset, and each contact received then
 * increments the counts of the groups it belongs to. Lookups by id, name or phone number are
 * linear scans that return the first match or null.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Common;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;
using System.Collections;
using AndroidApps;

namespace ZALRELIN.Device.Android
{
    /// <summary>
    /// 目录列表
    /// </summary>
    public class ContactList : DataItemList<Contact, IContact>, IContactList
    {
        ContactManager2 _mgr;
        AndroidDevice _device;
        SyncState _state = SyncState.None;
        /// <summary>
        /// Static, so it is shared by every ContactList in the process; it starts at 0 and holds
        /// the last id generated by Add(string, string, string).
        /// </summary>
        static int _devid;

        internal ContactList(ContactManager2 mgr, AndroidDevice device)
        {
            _mgr = mgr;
            _device = device;
        }
        #region IMobileSync 成员

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Load | MobileSyncMethods.Save; }
        }

        public SyncState SyncState
        {
            get { return _state; }
            internal set { _state = value; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Write | MobileSyncSupports.Write; }
        }

        #endregion

        /// <summary>
        /// Blocks the caller until a full load finishes if the list is not already Loaded,
        /// returning the task's WaitDone result; it returns true at once when the state is Loaded.
        /// </summary>
        public bool EnsureLoad()
        {
            if (_state != SyncState.Loaded)
            {
                IAsyncTask task = Load(null, null);
                return task.WaitDone(-1);
            }

            return true;
        }

        #region IMobileReader 成员

        /// <summary>
        /// Loads with a page size of 100 and no per-page callback.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            return Load(100, null, completed, userState);
        }

        public IAsyncTask Load(int pageSize, SyncPageReadHandler pageCompleted, SyncCompletedHandler completed, object userState)
        {
            // Set before sending so callers see Loading until HandleContactResponse moves the
            // state to Loaded or Error.
            _state = SyncState.Loading;
            IQPacket packet = new IQPacket(IQPacketType.get, new ContactQuery(MediaAction.sync, pageSize));
            return _device.Session.SendIQPacket(packet, new IQResponseEventHandler(HandleContactResponse), pageCompleted, completed, userState);
        }

        /// <summary>
        /// Runs once per response page: the first page empties the list and resets group counts,
        /// and later pages append to it.
        /// </summary>
        internal void HandleContactResponse(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                ContactResponse response = e.GetResponse<ContactResponse>();
                bool paging = response.IsPaging;

                // InitDict zeroes every group's MemberCount, so counts built from later pages
                // accumulate from zero for the whole load.
                if (response.IsFirstPage)
                {
                    ListClear();
                    _mgr.GroupList.InitDict();
                }

                // Stays null when the response is not paged, so e.SyncItems is null in that case
                // and also when a page has no items.
                ArrayList pageList = null;
                if (response.items != null)
                {
                    if (response.IsPaging)
                    {
                        pageList = new ArrayList(response.items.Length);
                    }

                    foreach (ContactResponse.ContactNode node in response.items)
                    {
                        Contact item = new Contact(_mgr, node);
                        ListAdd(item);

                        if (paging)
                        {
                            pageList.Add(item);
                        }

                        //更新组人数
                        foreach (ContactGroupProperty prop in item.Groups)
                        {
                            ContactGroup group = _mgr.GroupList.FindByDict(prop.GroupId);
                            if (group != null)
                            {
                                group.MemberCount++;
                            }
                        }

                        // Marks the freshly built contact as unchanged so that GetChanges does not
                        // return it on the next Save.
                        item.AcceptChanges();
                    }
                }

                e.SyncItems = pageList;
                // Set after every successful page, including intermediate ones of a paged load.
                _state = SyncState.Loaded;
            }
            else
            {
                _state = SyncState.Error;
            }
        }
        #endregion

        #region IMobileWriter 成员

        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            return Save(callback, null, userState);
        }

        /// <summary>
        /// Queues one save task per changed contact into a single MultiIQQueryTask, starts it and
        /// returns it; with no changes the task is started empty.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler callback, object userState)
        {
            _state = SyncState.Saving;
            MultiIQQueryTask task = new MultiIQQueryTask(_device.Session, OnSaveCompleted, allCompleted, userState);
            foreach (Contact item in GetChanges())
            {
                task.Add(item.GetSaveTask(callback, userState));
            }
            task.Start();

            return task;
        }

        /// <summary>
        /// Only a Success result returns the list to Loaded; any other result leaves the state at
        /// Saving.
        /// </summary>
        private void OnSaveCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Success)
                _state = SyncState.Loaded;
        }

        #endregion

        /// <summary>
        /// 按电话号码查找
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public IContact FindByNumber(string number)
        {
            // Returns the first contact in list order with any phone number that
            // PhoneNumberUtils.compare matches, or null.
            foreach (Contact item in this)
            {
                //判断所有电话号码
                foreach (ContactNormalProperty prop in item.PhoneNumbers)
                {
                    if (PhoneNumberUtils.compare(prop.Value, number, false))
                    {
                        return item;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same search as FindByNumber, but yields the matching contact's FullName instead of the
        /// contact.
        /// </summary>
        public string GetContactNameByNumber(string number)
        {
            foreach (Contact item in this)
            {
                foreach (ContactNormalProperty prop in item.PhoneNumbers)
                {
                    if (PhoneNumberUtils.compare(prop.Value, number, false))
                    {
                        return item.FullName;
                    }
                }
            }

            return null;
        }

        #region IContactList 成员
        IContact IContactList.Find(int id)
        {
            return Find(id);
        }

        public Contact Find(int id)
        {
            foreach (Contact item in this)
            {
                if (item.Id == id)
                    return item;
            }

            return null;
        }
        #endregion
        #region IContactList 成员

        /// <summary>
        /// Gives the new contact a generated id and adds it through the IContact Add overload.
        /// </summary>
        public IContact Add(string givenName, string middleName, string familyName)
        {
            Contact c = new Contact(_mgr);
            //附件生成一个ID，方便以后查找
            Random rdn = new Random(_devid);
            _devid = rdn.Next();
            int id = _devid;
            c.Id = id;
            c.GivenName = givenName;
            c.MiddleName = middleName;
            c.FamilyName = familyName;

            Add((IContact)c);
            return c;
        }

        #endregion
        #region ICollection<IContact> 成员

        IContact IContactList.this[int index]
        {
            get
            {
                return this[index];
            }
        }

        void IContactList.RemoveAt(int index)
        {
            RemoveAt(index);
        }

        #endregion
        #region IMobileReader 成员

        int IMobileReadSync.SyncVersion
        {
            get { return base.SyncVersion; }
        }

        #endregion
    }

    /// <summary>
    /// 联系人群组列表
    /// </summary>
    public class ContactGroupList : DataItemList<ContactGroup, IContactGroup>, IContactGroupList
    {
        ContactManager2 _mgr;
        AndroidDevice _device;
        SyncState _state = SyncState.None;
        /// <summary>
        /// Null until InitDict runs; FindByDict reads it without a check, so InitDict must come
        /// first.
        /// </summary>
        Dictionary<int, ContactGroup> _groupDict;

        internal ContactGroupList(ContactManager2 mgr)
        {
            _mgr = mgr;
            _device = mgr.Device;
        }
        #region IMobileSync 成员

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Load | MobileSyncMethods.Save; }
        }

        public SyncState SyncState
        {
            get { return _state; }
            internal set { _state = value; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Write | MobileSyncSupports.Write; }
        }

        #endregion

        #region IMobileReader 成员

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            _state = SyncState.Loading;
            return AccountGroupLoader.LoadGroups(_device.Session, HandleGroupResponse, callback, userState);
        }

        /// <summary>
        /// Each successful response rebuilds the list from scratch; there is no paging for groups.
        /// </summary>
        internal void HandleGroupResponse(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                ListClear();
                ContactGroupResponse response = e.GetResponse<ContactGroupResponse>();
                if (response.items != null)
                {
                    foreach (ContactGroupNode node in response.items)
                    {
                        ContactGroup item = new ContactGroup(_mgr, node);
                        ListAdd(item);
                        item.AcceptChanges();
                    }
                }

                _state = SyncState.Loaded;
            }
            else
            {
                _state = SyncState.Error;
            }
        }

        /// <summary>
        /// 初始化组字典，方便查找
        /// </summary>
        public void InitDict()
        {
            // Iterates the manager's GroupList; when two groups share an id only the first is
            // indexed and has its count reset.
            _groupDict = new Dictionary<int, ContactGroup>(this.Count);

            foreach (ContactGroup group in _mgr.GroupList)
            {
                if (!_groupDict.ContainsKey(group.Id))
                {
                    _groupDict.Add(group.Id, group);
                    group.MemberCount = 0;
                }
            }
        }

        /// <summary>
        /// Returns null when the id is not in the dictionary; the TryGetValue result itself is not
        /// used.
        /// </summary>
        public ContactGroup FindByDict(int groupId)
        {
            ContactGroup group = null;
            bool ret = _groupDict.TryGetValue(groupId, out group);

            return group;
        }
        #endregion

        #region IMobileList 成员

        public IContactGroup Add(string name)
        {
            ContactGroup item = new ContactGroup(_mgr, name);

            Add(item as IContactGroup);

            return item;
        }
        #endregion

        #region IContactGroupList 成员

        IContactGroup IContactGroupList.Find(string name)
        {
            return Find(name);
        }

        /// <summary>
        /// Case-insensitive name match; returns the first group in list order, or null.
        /// </summary>
        public ContactGroup Find(string name)
        {
            foreach (ContactGroup item in this)
            {
                if (string.Compare(item.Name, name, true) == 0)
                    return item;
            }

            return null;
        }

        #endregion

        #region IContactGroupList 成员

        IContactGroup IContactGroupList.Find(int id)
        {
            return Find(id);
        }

        public ContactGroup Find(int id)
        {
            foreach (ContactGroup item in this)
            {
                if (item.Id == id)
                    return item;
            }

            return null;
        }
        #endregion

        #region IMobileWriter 成员

        public IAsyncTask Save(SyncCompletedHandler allCompleted, object userState)
        {
            return Save(allCompleted, null, userState);
        }

        /// <summary>
        /// Same flow as ContactList.Save, but any non-Success result sets the state to Error.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            MultiIQQueryTask task = new MultiIQQueryTask(_device.Session, OnSaveCompleted, allCompleted, userState);
            _state = SyncState.Saving;
            foreach (ContactGroup item in GetChanges())
            {
                task.Add(item.GetSaveTask(itemCompleted, userState));
            }
            task.Start();

            return task;
        }

        private void OnSaveCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Success)
                _state = SyncState.Loaded;
            else
                _state = SyncState.Error;
        }
        #endregion

        #region ICollection<IContactGroup> 成员

        IContactGroup IContactGroupList.this[int index]
        {
            get
            {
                return this[index];
            }
        }

        void IContactGroupList.RemoveAt(int index)
        {
            RemoveAt(index);
        }

        #endregion
        #region IMobileReader 成员

        int IMobileReadSync.SyncVersion
        {
            get { return base.SyncVersion; }
        }

        #endregion
    }

    /// <summary>
    /// Holds the device's contact accounts and counts successful loads as its sync version.
    /// </summary>
    public class ContactAccountList : List<IContactAccount>, IContactAccountList
    {
        AndroidDevice _device;
        SyncState _state = SyncState.None;
        /// <summary>
        /// Incremented on each successful account response, so SyncVersion counts completed loads
        /// rather than tracking data changes.
        /// </summary>
        int _version = 0;

        internal ContactAccountList(AndroidDevice device)
        {
            _device = device;
        }
        #region IMobileSync 成员

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Load | MobileSyncMethods.Save; }
        }

        public SyncState SyncState
        {
            get { return _state; }
            internal set { _state = value; }
        }

        #endregion

        #region IMobileReader 成员

        public int SyncVersion
        {
            get { return _version; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Write; }
        }

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            _state = SyncState.Loading;
            return AccountGroupLoader.LoadAccounts(_device.Session, HandleAccountResponse, callback, userState);
        }

        /// <summary>
        /// Replaces the whole list on a successful response; on failure the list keeps its old
        /// items and only the state changes to Error.
        /// </summary>
        internal void HandleAccountResponse(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                Clear();
                ContactAccountResponse response = e.GetResponse<ContactAccountResponse>();
                if (response.items != null)
                {
                    foreach (ContactAccountResponse.AccountNode node in response.items)
                    {
                        ContactAccount item = new ContactAccount(node);
                        this.Add(item);
                    }
                }

                _version++;
                _state = SyncState.Loaded;
            }
            else
            {
                _state = SyncState.Error;
            }
        }

        #endregion

        #region IContactAccountList 成员

        /// <summary>
        /// First account whose name equals accountName, compared without regard to case; null when
        /// none match.
        /// </summary>
        public IContactAccount Find(string accountName)
        {
            foreach (IContactAccount item in this)
            {
                if (string.Compare(item.Name, accountName, true) == 0)
                    return item;
            }

            return null;
        }

        IContactAccount IContactAccountList.this[int index]
        {
            get
            {
                return this[index];
            }
        }

        #endregion
    }
}
