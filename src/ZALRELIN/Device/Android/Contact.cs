/*
 * Represents one phone contact exchanged with an Android device: a ContactRecord holding the name,
 * account, picture and flags, plus eleven property lists (groups, numbers, emails, IM, addresses,
 * organizations, websites, nicknames, notes, dates, SIP). A contact is either built empty or
 * loaded from a ContactNode the device returned. When loaded, every list is filled and accepted,
 * and the names of labelled entries are registered in the manager's shared LabelCollection. Any
 * edit reported by a list moves an Unchanged contact to Modified through one shared handler.
 * GetSaveTask picks an add, update or remove request from ItemState, and Save starts it on the
 * device session. The reply handlers copy device ids back and accept or reject pending changes,
 * while ToNode and Serialize turn the record plus each list's pending sub-changes into a
 * ContactNode.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using AndroidApps;
using ZALRELIN.Serialization;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;
using ContactNode = ZALRELIN.Device.Android.Protocols.Packets.ContactResponse.ContactNode;
using GroupItem = ZALRELIN.Device.Android.Protocols.Packets.ContactResponse.GroupItem;
using TextItem = ZALRELIN.Device.Android.Protocols.Packets.ContactResponse.TextItem;
using AddressItem = ZALRELIN.Device.Android.Protocols.Packets.ContactResponse.AddressItem;
using OrganizationItem = ZALRELIN.Device.Android.Protocols.Packets.ContactResponse.OrganizationItem;
using NamelessItem = ZALRELIN.Device.Android.Protocols.Packets.ContactResponse.NamelessItem;

namespace ZALRELIN.Device.Android
{
    /// <summary>
    /// 表示联系人实体
    /// </summary>
    public class Contact : DataItem<Contact.ContactRecord>, IContact, IMobileItemSync
    {
        #region Storage Region
        /// <summary>
        /// 定义 创建联系人的生成器
        /// </summary>
        readonly ContactManager2 factory;

        //联系人分组属性
        ContactGroupPropertyList groups;
        //联系人电子邮箱属性
        ContactNormalPropertyList emails;
        //联系人电话号码属性
        ContactNormalPropertyList phoneNumbers;
        //联系人 IM 账户属性
        ContactIMPropertyList iMAddresses;
        //联系人地址属性
        ContactAddressPropertyList addresses;
        //联系人组织属性
        ContactOrganizationPropertyList organizations;
        //联系人网页属性
        ContactNormalPropertyList websites;
        //联系人字符串属性
        ContactStringPropertyList nickNames;
        //联系人备注属性
        ContactStringPropertyList notes;
        //联系人日期属性
        ContactDatePropertyList dates;
        //联系人会话发起协议属性
        ContactNormalPropertyList sips;
        #endregion

        #region Constructor Region
        /// <summary>
        /// 该类的构造方法
        /// </summary>
        internal Contact(ContactManager2 factory)
        {
            // Every list field is assigned before SubscribeChangeEvents runs, because that method
            // attaches a handler to each field and would hit a null reference on any list still
            // unassigned.
            this.factory = factory;
            // The group list is the only one built with the manager; all the other lists are
            // created without it.
            groups = new ContactGroupPropertyList(factory);
            emails = new ContactNormalPropertyList();
            phoneNumbers = new ContactNormalPropertyList();
            iMAddresses = new ContactIMPropertyList();
            addresses = new ContactAddressPropertyList();
            organizations = new ContactOrganizationPropertyList();
            websites = new ContactNormalPropertyList();
            nickNames = new ContactStringPropertyList();
            notes = new ContactStringPropertyList();
            dates = new ContactDatePropertyList();
            sips = new ContactNormalPropertyList();
            // Subscribing last means every later ItemChanged from these lists reaches
            // NestedCollection_ItemChanged, including those raised while the node constructor
            // below fills them.
            SubscribeChangeEvents();
        }

        /// <summary>
        /// 该类的构造方法
        /// </summary>
        /// <param name="factory">联系人管理器</param>
        /// <param name="node">设备响应的联系人节点</param>
        internal Contact(ContactManager2 factory, ContactResponse.ContactNode node)
            : this(factory)
        {
            // The chained constructor has already created and subscribed the empty lists, so this
            // only fills the record and then each list. LoadFromNode copies the scalar fields;
            // each nested array below is skipped when the device sent none (a null array).
            Record.LoadFromNode(factory, node);

            //将 分组标签（Group） 添加到列表
            if (node.groups != null)
            {
                // Groups are added through the Groups property, which returns the same groups
                // field; unlike the other named lists, no label is registered for them.
                foreach (GroupItem temp in node.groups)
                {
                    //将一个分组属性添加进来
                    this.Groups.Add(new ContactGroupProperty(factory, temp));
                }
                // AcceptChanges runs once per list, after its loop, so all entries read from the
                // device are accepted together before any later edit to that list.
                groups.AcceptChanges();
            }

            //将 电话号码标签（PhoneNumber）添加进来
            if (node.numbers != null)
            {
                foreach (TextItem numberNode in node.numbers)
                {
                    // A number's name is its label; CheckAdd registers it in the manager's
                    // LabelCollection as a Number label, and the returned label is not used here.
                    phoneNumbers.Add(new ContactNormalProperty(numberNode));
                    //检查遍历到的电话号码类型在标签集合中是否已经添加，如果没有，就将其添加进来
                    IContactPropertyLabel label = factory.LabelCollection.CheckAdd(numberNode.name, PropertyLabelType.Number);
                }
                phoneNumbers.AcceptChanges();
            }

            //将 电子邮箱标签（Email）添加进来
            if (node.emails != null)
            {
                foreach (TextItem emailNode in node.emails)
                {
                    // Emails follow the same pattern as numbers, registering each name as an Email
                    // label.
                    emails.Add(new ContactNormalProperty(emailNode));
                    //检查遍历到的电子邮箱类型在标签集合中是否已经添加，如果没有，就将其添加进来
                    factory.LabelCollection.CheckAdd(emailNode.name, PropertyLabelType.Email);
                }
                emails.AcceptChanges();
            }

            //将 IM账户标签（IM） 添加进来
            if (node.ims != null)
            {
                foreach (TextItem imNode in node.ims)
                {
                    // IM entries become ContactIMProperty objects, a different type from numbers
                    // and emails, though they are read from the same TextItem shape.
                    iMAddresses.Add(new ContactIMProperty(imNode));
                    //检查遍历到的 IM 账户类型在标签集合中是否已经添加，如果没有，就将其添加进来
                    factory.LabelCollection.CheckAdd(imNode.name, PropertyLabelType.Im);
                }
                iMAddresses.AcceptChanges();
            }

            //将 地址标签（Address） 添加进来
            if (node.addresses != null)
            {
                // AddressItem carries the structured address; only its name is registered, as an
                // Address label.
                foreach (AddressItem adrsNode in node.addresses)
                {
                    //将地址添加进来
                    addresses.Add(new AddressProperty(adrsNode));
                    //并检查遍历到的 地址类型 在标签集合中是否已经添加，如果没有，就将其添加进来
                    IContactPropertyLabel label = factory.LabelCollection.CheckAdd(adrsNode.name, PropertyLabelType.Address);
                }
                addresses.AcceptChanges();
            }

            //将 组织标签（Organization） 添加进来
            if (node.organizations != null)
            {
                foreach (OrganizationItem orgNode in node.organizations)
                {
                    // Organizations are loaded like addresses, with their names registered as
                    // Organization labels.
                    organizations.Add(new OrganizationProperty(orgNode));
                    //检查遍历到的组织类型在标签集合中是否已经添加，如果没有，就将其添加进来
                    IContactPropertyLabel label = factory.LabelCollection.CheckAdd(orgNode.name, PropertyLabelType.Organization);
                }
                organizations.AcceptChanges();
            }

            //将 网址标签（Website） 添加进来
            if (node.websites != null)
            {
                // Websites use ContactNormalProperty like phone numbers, but are built from a
                // NamelessItem. In ToNode they are written back through ToNamelessItem.
                foreach (NamelessItem websiteNode in node.websites)
                {
                    // No label is registered for websites, unlike numbers or emails.
                    websites.Add(new ContactNormalProperty(websiteNode));
                }
                websites.AcceptChanges();
            }

            //将 简称标签（Name） 添加进来
            if (node.nicknames != null)
            {
                foreach (NamelessItem nicknameNode in node.nicknames)
                {
                    // Nicknames and notes arrive as NamelessItem entries, so there is no name to
                    // register; both become StringProperty objects in separate lists.
                    nickNames.Add(new StringProperty(nicknameNode));
                }
                nickNames.AcceptChanges();
            }

            //将 备注标签（Note） 添加进来
            if (node.notes != null)
            {
                foreach (NamelessItem noteNode in node.notes)
                {
                    notes.Add(new StringProperty(noteNode));
                }
                notes.AcceptChanges();
            }

            //将 日期标签（Date） 添加进来
            if (node.dates != null)
            {
                foreach (TextItem dateNode in node.dates)
                {
                    // Date entries keep a label name, registered under PropertyLabelType.Dates.
                    dates.Add(new ContactDateProperty(dateNode));

                    factory.LabelCollection.CheckAdd(dateNode.name, PropertyLabelType.Dates);
                }
                dates.AcceptChanges();
            }

            //将 会话（应用）程序标签（SIP） 添加进来
            if (node.sip != null)
            {
                foreach (TextItem temp in node.sip)
                {
                    // SIP addresses reuse ContactNormalProperty like phone numbers and register
                    // their names as SipAddress labels.
                    sips.Add(new ContactNormalProperty(temp));
                    factory.LabelCollection.CheckAdd(temp.name, PropertyLabelType.SipAddress);
                }
                sips.AcceptChanges();
            }
        }
        #endregion

        #region Rcord Interface Implement
        /// <summary>
        /// 表示设备上联系人的索引值。这个属性也称为设备上联系人的主健属性 ID 值
        /// </summary>
        public int Id
        {
            // The scalar properties below read and write fields of the current Record directly; a
            // setter only assigns the field and does not itself raise ItemChanged or change
            // ItemState. Id holds the random value from the ContactRecord constructor until
            // LoadFromNode or the add reply overwrites it.
            get { return Record.id; }
            set { Record.id = value; }
        }

        /// <summary>
        /// 与 账户名称 属性相同。
        /// </summary>
        public string Account
        {
            get { return Record.accountname; }
            set { Record.accountname = value; }
        }

        /// <summary>
        /// 与 账户类型 属性相同。
        /// </summary>
        public string AccountType
        {
            get { return Record.accounttype; }
            set { Record.accounttype = value; }
        }

        /// <summary>
        /// 关联姓名ID
        /// </summary>
        public int NameId
        {
            get { return Record.nameid; }
            set { Record.nameid = value; }
        }

        /// <summary>
        /// 名
        /// </summary>
        public string GivenName
        {
            // The three name parts live in the nested name object, not in ContactRecord's own
            // fields.
            get { return Record.name.First; }
            set { Record.name.First = value; }
        }

        /// <summary>
        /// 中间名
        /// </summary>
        public string MiddleName
        {
            get { return Record.name.Middle; }
            set { Record.name.Middle = value; }
        }

        /// <summary>
        /// 姓
        /// </summary>
        public string FamilyName
        {
            get { return Record.name.Last; }
            set { Record.name.Last = value; }
        }

        /// <summary>
        /// 名字全称
        /// </summary>
        public string FullName
        {
            // FullName has no setter and reads name.Full; the separate fullName field, which
            // LoadFromNode fills from node.name and ToNode writes back, is not what this property
            // returns.
            get { return Record.name.Full; }
        }

        /// <summary>
        /// 正式名字
        /// </summary>
        public string FormalName
        {
            get { return Record.formalName; }
            set { Record.formalName = value; }
        }

        /// <summary>
        /// 关联的图片
        /// </summary>
        public string Picture
        {
            get { return Record.picture; }
            set { Record.picture = value; }
        }

        /// <summary>
        /// 关联的图片数据
        /// </summary>
        public byte[] PictureData
        {
            // PictureData holds decoded bytes; ContactRecord converts them to and from the base64
            // icondata string of the node.
            get { return Record.pictureData; }
            set { Record.pictureData = value; }
        }

        /// <summary>
        /// 铃声路径或URI
        /// </summary>
        public string RingTone
        {
            get { return Record.ringTone; }
            set { Record.ringTone = value; }
        }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreateTime
        {
            get { return Record.createTime; }
            set { Record.createTime = value; }
        }

        /// <summary>
        /// 修改时间
        /// </summary>
        public DateTime ModifyTime
        {
            get { return Record.modifyTime; }
            set { Record.modifyTime = value; }
        }

        /// <summary>
        /// 姓名前缀
        /// </summary>
        public string Prefix
        {
            get { return Record.prefix; }
            set { Record.prefix = value; }
        }

        /// <summary>
        /// 姓名后缀
        /// </summary>
        public string Suffix
        {
            get { return Record.suffix; }
            set { Record.suffix = value; }
        }

        /// <summary>
        /// 名字的拼音
        /// </summary>
        public string GivenPronunciation
        {
            get { return Record.givenPronunciation; }
            set { Record.givenPronunciation = value; }
        }

        /// <summary>
        /// 姓氏的拼音
        /// </summary>
        public string FamilyPronunciation
        {
            get { return Record.familyPronunciation; }
            set { Record.familyPronunciation = value; }
        }

        /// <summary>
        /// 中间名的拼音
        /// </summary>
        public string MiddlePronunciation
        {
            get { return Record.middlePronunciation; }
            set { Record.middlePronunciation = value; }
        }

        /// <summary>
        /// 是否已被设置收藏
        /// </summary>
        public bool Favorited
        {
            // Favorited corresponds to the node's stared value, which is carried there as 0 or 1.
            get { return Record.favorited; }
            set { Record.favorited = value; }
        }

        #endregion

        #region Relative Properties
        /// <summary>
        /// 获取联系人所属分组。
        /// </summary>
        public IContactGroupPropertyList Groups
        {
            // These getters return the live list fields behind interfaces; callers edit the lists
            // in place, and those edits are what drive NestedCollection_ItemChanged.
            get { return this.groups; }
        }

        /// <summary>
        /// 获取联系人电子邮箱属性的集合。
        /// </summary>
        public IContactNormalPropertyList Emails
        {
            get { return this.emails; }
        }

        /// <summary>
        /// 获取联系人电话号码属性的集合。
        /// </summary>
        public IContactNormalPropertyList PhoneNumbers
        {
            get { return this.phoneNumbers; }
        }

        /// <summary>
        /// 获取联系人 IM 账户属性的集合。
        /// </summary>
        public IContactIMPropertyList IMAddresses
        {
            get { return this.iMAddresses; }
        }

        /// <summary>
        /// 获取联系人地址属性的集合。
        /// </summary>
        public IContactAddressPropertyList Addresses
        {
            get { return this.addresses; }
        }

        /// <summary>
        /// 获取联系人组织属性的集合。
        /// </summary>
        public IContactOrganizationPropertyList Organizations
        {
            get { return this.organizations; }
        }

        /// <summary>
        /// 获取联系人网页属性的集合。
        /// </summary>
        public IContactNormalPropertyList Websites
        {
            // Websites exposes the same interface as phone numbers, even though its node form is a
            // NamelessItem.
            get { return this.websites; }
        }

        /// <summary>
        /// 获取联系人字符串属性的集合。
        /// </summary>
        public IContactStringPropertyList NickNames
        {
            get { return this.nickNames; }
        }

        /// <summary>
        /// 获取联系人备注属性的集合。
        /// </summary>
        public IContactStringPropertyList Notes
        {
            get { return this.notes; }
        }

        /// <summary>
        /// 获取联系人日期属性的集合。
        /// </summary>
        public IContactDatePropertyList Dates
        {
            get { return this.dates; }
        }

        /// <summary>
        /// 获取联系人会话发起协议属性的集合。
        /// </summary>
        public IContactNormalPropertyList Sips
        {
            get { return this.sips; }
        }
        #endregion

        #region 对象方法
        /// <summary>
        /// 订阅 记录改变 事件，主要监视发生变动时，将状态重新设置为可修改
        /// </summary>
        private void SubscribeChangeEvents()
        {
            //分组
            this.groups.ItemChanged += new DataItemChangeEventHandler(NestedCollection_ItemChanged);
            //邮箱
            this.emails.ItemChanged += new DataItemChangeEventHandler(NestedCollection_ItemChanged);
            //号码
            this.phoneNumbers.ItemChanged += new DataItemChangeEventHandler(NestedCollection_ItemChanged);
            //IM
            this.iMAddresses.ItemChanged += new DataItemChangeEventHandler(NestedCollection_ItemChanged);
            //Sip
            this.sips.ItemChanged += new DataItemChangeEventHandler(NestedCollection_ItemChanged);
            //地址
            this.addresses.ItemChanged += new DataItemChangeEventHandler(NestedCollection_ItemChanged);
            //组织
            this.organizations.ItemChanged += new DataItemChangeEventHandler(NestedCollection_ItemChanged);
            //网站
            this.websites.ItemChanged += new DataItemChangeEventHandler(NestedCollection_ItemChanged);
            //昵称
            this.nickNames.ItemChanged += new DataItemChangeEventHandler(NestedCollection_ItemChanged);
            //备注
            this.notes.ItemChanged += new DataItemChangeEventHandler(NestedCollection_ItemChanged);
            //日期
            this.dates.ItemChanged += new DataItemChangeEventHandler(NestedCollection_ItemChanged);
        }

        /// <summary>
        /// 监视联系人关联的属性发生变化时，如果联系人的状态为 未修改，则将状态重新设置为： DataItemState.Modified。
        /// </summary>
        private void NestedCollection_ItemChanged(object sender, DataItemChangeEventArgs args)
        {
            // All eleven lists share this handler, so the sender is not examined; only the action
            // decides anything.
            DataItemAction action = args.Action;

            // Add, Delete and Change all count as edits; any other action value falls out of the
            // switch and is ignored.
            switch (action)
            {
                case DataItemAction.Add:
                case DataItemAction.Delete:
                case DataItemAction.Change:
                    {
                        // Only an Unchanged contact is moved to Modified. An Added contact stays
                        // Added, so it is still sent as an add, and a Deleted one stays Deleted
                        // rather than turning into an update.
                        if (this.ItemState == DataItemState.Unchanged)
                            base.SetModified();
                    }
                    break;
            }
        }
        #endregion

        #region ICloneable Methods
        /// <summary>
        /// 克隆 当前联系人 的一个副本。
        /// </summary>
        /// <returns>返回一个新的 Contact 对象的引用。</returns>
        public virtual object Clone()
        {
            // The constructor here already creates and subscribes its own empty lists; those are
            // replaced below and not used afterwards.
            Contact clone = new Contact(this.factory);

            // The record is copied through ContactRecord.Clone, which defers to DataRecord.Clone.
            clone.Record = (ContactRecord)this.Record.Clone();

            // Each list is rebuilt with its copy constructor from this contact's list; the group
            // list again also takes the manager.
            clone.groups = new ContactGroupPropertyList(this.factory, this.groups);
            clone.emails = new ContactNormalPropertyList(this.emails);
            clone.addresses = new ContactAddressPropertyList(this.addresses);
            clone.phoneNumbers = new ContactNormalPropertyList(this.phoneNumbers);
            clone.iMAddresses = new ContactIMPropertyList(this.iMAddresses);
            clone.organizations = new ContactOrganizationPropertyList(this.organizations);
            clone.websites = new ContactNormalPropertyList(this.websites);
            clone.nickNames = new ContactStringPropertyList(this.nickNames);
            clone.notes = new ContactStringPropertyList(this.notes);
            clone.dates = new ContactDatePropertyList(this.dates);
            clone.sips = new ContactNormalPropertyList(this.sips);

            // Subscribing again is required because the handlers attached in the constructor
            // belong to the replaced lists; without it, edits to the clone's lists would never
            // mark the clone Modified.
            clone.SubscribeChangeEvents();
            return clone;
        }
        #endregion

        #region Save Methods
        /// <summary>
        /// 保存当前联系人实例的状态。创建保存任务并在设备会话上开始执行。
        /// </summary>
        /// <param name="completed">当保存联系人信息的异步操作任务完成后执行的委托。</param>
        /// <param name="userState">传递给完成委托的对象。</param>
        /// <returns>返回所创建的保存任务；如果无需保存，则返回 null。</returns>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            // GetSaveTask decides which request, if any, fits the current ItemState; a null result
            // means nothing is started.
            IQQueryTask query = GetSaveTask(completed, userState);
            if (query != null)
                query.Start(this.factory.Device.Session);
            // The task is returned after Start so the caller can track it; null is passed through
            // unchanged.
            return query;
        }

        /// <summary>
        /// 获取一个表示用于保存当前联系人信息的异步操作任务。该方法只是创建了一个可以初始化并开始执行的异步操作任务，而不执行保存联系人的操作。调用返回值的 Start 方法，开始执行保存操作；
        /// </summary>
        /// <param name="completed">当保存联系人信息的异步操作任务完成后执行的委托。</param>
        /// <param name="userState">传递给状态保存的异步操作任务完成后执行的委托的对象。</param>
        /// <returns>
        /// 如果联系人被标记为 DataItemState.Added，返回发送添加请求的任务。
        /// 如果状态为 DataItemState.Modified，返回发送更新请求的任务。
        /// 如果状态为 DataItemState.Deleted 且 Id 不为 0，返回发送删除请求的任务；Id 为 0 时直接接受更改并以错误结果调用 completed，返回 null。
        /// 其它状态返回 null。
        /// </returns>
        public IQQueryTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            // ItemState selects the request: Added sends an add, Modified sends an update, and
            // Deleted sends a remove unless Id is 0. Unchanged or any other state returns null.
            switch (base.ItemState)
            {
                case DataItemState.Added:
                    // Add replies go to OnAppendContactQueryExecuted, which copies the
                    // device-assigned ids back onto the contact and its entries.
                    return GetSaveTask(MediaAction.add, new IQResponseEventHandler(OnAppendContactQueryExecuted), completed, userState);

                case DataItemState.Deleted:
                    // Id 0 means the phone never assigned a record id, so there is nothing to
                    // delete on the device. The removal is accepted locally and completed reports
                    // SyncResult.Failed with code 0.
                    if (this.Id == 0)
                    {
                        // The contact is accepted locally and completed is invoked synchronously,
                        // before GetSaveTask returns null, so Save starts nothing in this case.
                        base.AcceptChanges();
                        if (completed != null)
                            completed(this, new SyncItemCompletedEventArgs(userState, this, SyncResult.Failed, 0, String.Empty, SyncItemAction.Change));
                    }
                    else
                    {
                        // The remove task gets no response handler, so only the completed delegate
                        // sees its outcome and no ids are copied back.
                        return GetRemoveTask(null, completed, userState);
                    }
                    break;

                case DataItemState.Modified:
                    // Update replies go to OnUpdateContactQueryExecuted, which matches the reply
                    // by Id.
                    return GetSaveTask(MediaAction.update, new IQResponseEventHandler(OnUpdateContactQueryExecuted), completed, userState);
            }
            return null;
        }

        /// <summary>
        /// 获取一个表示用于从设备上删除当前联系人的异步操作任务。
        /// </summary>
        /// <param name="query">当信息查询的异步操作任务完成后执行的委托。可为 null。</param>
        /// <param name="completed">当同步后台作业执行完成后执行的委托。</param>
        /// <param name="userState">传递给完成委托的对象。</param>
        /// <returns>返回发送删除请求的异步操作任务。</returns>
        private IQQueryTask GetRemoveTask(IQResponseEventHandler query, SyncItemCompletedHandler completed, object userState)
        {
            // The remove packet wraps a ContactQuery built from ToNode(). In the Deleted state the
            // record part of that node carries only the id, plus any pending sub-changes of the
            // lists.
            IQPacket iQPacket = new IQPacket(IQPacketType.set, new ContactQuery(MediaAction.remove, ToNode()));
            return new DataItemIQQueryTask(this, iQPacket, query, completed, userState);
        }

        /// <summary>
        /// 获取一个表示用于保存当前联系人信息的异步操作任务。该方法只是创建了一个可以初始化并开始执行的异步操作任务，而不执行保存联系人的操作。调用返回值的 Start 方法，开始执行保存操作；
        /// </summary>
        /// <param name="action">指示当前定义查询任务的操作类型。</param>
        /// <param name="query">当信息查询的异步操作任务完成后执行的委托。可为 null。</param>
        /// <param name="completed">当同步后台作业执行完成后执行的委托。</param>
        /// <param name="userState">传递给状态保存的异步操作任务完成后执行的委托的对象。</param>
        /// <returns>根据 action 参数创建设备与媒体库同步的异步操作任务。</returns>
        private IQQueryTask GetSaveTask(MediaAction action, IQResponseEventHandler query, SyncItemCompletedHandler completed, object userState)
        {
            // Add and update both wrap the whole contact in a ContactXmlQuery; only the action and
            // the reply handler differ between them.
            IQPacket iQPacket = new IQPacket(IQPacketType.set, new ContactXmlQuery(action, this));
            // DataItemIQQueryTask receives both delegates: query handles the raw reply, and
            // completed reports the sync result to the caller.
            return new DataItemIQQueryTask(this, iQPacket, query, completed, userState);
        }

        /// <summary>
        /// 提供添加联系人操作成功时，接受响应后修改状态操作
        /// </summary>
        private void OnAppendContactQueryExecuted(object sender, IQResponseEventArgs response)
        {
            // Only a normal response counts as success; any other state rejects every list and
            // then the record below.
            if (response.State == IQResponseType.response)
            {
                ContactResponse contactResponse = response.GetResponse<ContactResponse>();
                if (contactResponse.items != null)
                {
                    // Only the first reply item is examined, because the break runs after the
                    // first iteration whether or not its ids passed the check.
                    foreach (ContactNode node in contactResponse.items)
                    {
                        // Both ids must be nonzero, oldid being the id the contact was sent with
                        // and id the one in the reply. For example, oldid 12345 with id 57 sets Id
                        // to 57. With id 0 nothing is copied, but the changes are still accepted
                        // below.
                        if (node.oldid != 0 && node.id != 0)
                        {
                            this.Id = node.id;
                            this.NameId = node.nameid;
                            this.Account = node.accountname;
                            // After the contact's own ids, each list has its entries renumbered
                            // through SyncTagId from the matching reply array.
                            this.AccountType = node.accounttype;

                            //分组同步到设备上标识
                            SyncTagId(node.groups, (IContactPropertyCollection)this.Groups);
                            //电话同步到设备上标识
                            SyncTagId(node.numbers, (IContactPropertyCollection)this.PhoneNumbers);
                            //邮箱同步到设备上标识
                            SyncTagId(node.emails, (IContactPropertyCollection)this.Emails);
                            //IM同步到设备上标识
                            SyncTagId(node.ims, (IContactPropertyCollection)this.IMAddresses);
                            //Sip同步到设备上标识
                            SyncTagId(node.sip, (IContactPropertyCollection)this.Sips);
                            //组织同步到设备上标识
                            SyncTagId(node.organizations, (IContactPropertyCollection)this.Organizations);
                            //简称同步到设备上标识
                            SyncTagId(node.nicknames, (IContactPropertyCollection)this.NickNames);
                            //表示网站同步到设备上标识
                            SyncTagId(node.websites, (IContactPropertyCollection)this.Websites);
                            //备注同步到设备上标识
                            SyncTagId(node.notes, (IContactPropertyCollection)this.Notes);
                            //地址同步到设备上标识
                            SyncTagId(node.addresses, (IContactPropertyCollection)this.Addresses);
                            //日期同步到设备上标识
                            SyncTagId(node.dates, (IContactPropertyCollection)this.Dates);

                        }
                        break;
                    }
                }

                // Acceptance runs on every successful response, even when the reply had no items
                // or its first item failed the id check.
                this.groups.AcceptChanges();
                this.emails.AcceptChanges();
                this.phoneNumbers.AcceptChanges();
                this.iMAddresses.AcceptChanges();
                this.sips.AcceptChanges();
                this.addresses.AcceptChanges();
                this.organizations.AcceptChanges();
                this.websites.AcceptChanges();
                this.nickNames.AcceptChanges();
                this.notes.AcceptChanges();
                this.dates.AcceptChanges();
                // The contact itself is accepted last, after all of its lists.
                base.AcceptChanges();
            }
            else
            {
                // On a failed add, pending edits are discarded in every list and then in the
                // contact's own record.
                this.groups.RejectChanges();
                this.emails.RejectChanges();
                this.phoneNumbers.RejectChanges();
                this.iMAddresses.RejectChanges();
                this.sips.RejectChanges();
                this.addresses.RejectChanges();
                this.organizations.RejectChanges();
                this.websites.RejectChanges();
                this.nickNames.RejectChanges();
                this.notes.RejectChanges();
                this.dates.RejectChanges();
                base.RejectChanges();
            }
        }

        /// <summary>
        /// 提供同步属性 ID 操作
        /// </summary>
        /// <param name="nodes">响应时节点</param>
        /// <param name="properties">属性集合</param>
        private void SyncTagId(DataSubNode[] nodes, IContactPropertyCollection properties)
        {
            // A null array means the reply carried no entries of that kind, so the list is left as
            // it is.
            if (nodes != null)
            {
                foreach (DataSubNode node in nodes)
                {
                    // Entries with oldid 0 are skipped. For the others, UpdateId maps the id sent
                    // to the id returned; for example, oldid 9001 with id 14 renumbers that entry
                    // to 14. The GroupItem, TextItem and other reply arrays arrive here as
                    // DataSubNode[] through array covariance.
                    if (node.oldid != 0)
                    {
                        properties.UpdateId(node.oldid, node.id);
                    }
                }
            }
        }

        /// <summary>
        /// 提供更新联系人信息成功时，接受响应后修改状态操作
        /// </summary>
        private void OnUpdateContactQueryExecuted(object sender, IQResponseEventArgs response)
        {
            // Unlike the add handler, this one has no failure branch: a failed update reply leaves
            // every list and the record untouched, with nothing accepted or rejected.
            if (response.State == IQResponseType.response)
            {
                ContactResponse contactResponse = response.GetResponse<ContactResponse>();
                if (contactResponse.items != null)
                {
                    foreach (ContactNode node in contactResponse.items)
                    {
                        // The reply is searched for the item whose id equals this contact's Id;
                        // items for other ids are skipped, and the loop stops at the first match.
                        if (node.id == this.Id)
                        {
                            // A null or empty icon leaves Record.picture unchanged, the value "."
                            // clears it to null, and any other value replaces it.
                            if (!String.IsNullOrEmpty(node.icon))
                            {
                                if (node.icon == ".")
                                    node.icon = null;
                                // The picture is written to Record directly instead of through the
                                // Picture property.
                                this.Record.picture = node.icon;
                            }
                            //分组同步到设备上标识
                            SyncTagId(node.groups, (IContactPropertyCollection)this.Groups);
                            //电话同步到设备上标识
                            SyncTagId(node.numbers, (IContactPropertyCollection)this.PhoneNumbers);
                            //邮箱同步到设备上标识
                            SyncTagId(node.emails, (IContactPropertyCollection)this.Emails);
                            //IM同步到设备上标识
                            SyncTagId(node.ims, (IContactPropertyCollection)this.IMAddresses);
                            //Sip同步到设备上标识
                            SyncTagId(node.sip, (IContactPropertyCollection)this.Sips);
                            //组织同步到设备上标识
                            SyncTagId(node.organizations, (IContactPropertyCollection)this.Organizations);
                            //简称同步到设备上标识
                            SyncTagId(node.nicknames, (IContactPropertyCollection)this.NickNames);
                            //表示网站同步到设备上标识
                            SyncTagId(node.websites, (IContactPropertyCollection)this.Websites);
                            //备注同步到设备上标识
                            SyncTagId(node.notes, (IContactPropertyCollection)this.Notes);
                            //地址同步到设备上标识
                            SyncTagId(node.addresses, (IContactPropertyCollection)this.Addresses);
                            //日期同步到设备上标识
                            SyncTagId(node.dates, (IContactPropertyCollection)this.Dates);
                            // As in the add handler, dates are re-numbered from an update reply.
                            break;
                        }
                    }
                }

                // As in the add handler, acceptance runs on every successful response, whether or
                // not a matching item was found.
                this.groups.AcceptChanges();
                this.emails.AcceptChanges();
                this.phoneNumbers.AcceptChanges();
                this.iMAddresses.AcceptChanges();
                this.sips.AcceptChanges();
                this.addresses.AcceptChanges();
                this.organizations.AcceptChanges();
                this.websites.AcceptChanges();
                this.nickNames.AcceptChanges();
                this.notes.AcceptChanges();
                this.dates.AcceptChanges();
                base.AcceptChanges();
            }
        }

        #endregion

        #region IXmlSerializable methods

        /// <summary>
        /// 将当前联系人序列化为给定 XML 节点的子节点。
        /// </summary>
        /// <param name="Node">目标 XML 节点</param>
        public void Serialize(XmlElement Node)
        {
            // The output depends on ItemState: Modified writes a new and an old node, Deleted
            // writes the current record's node, and every other state writes ToNode().
            SimpleXmlSerializer serializer = new SimpleXmlSerializer();

            if (this.ItemState == DataItemState.Modified)
            {
                // Both nodes take their list arrays from this contact's current lists, so those
                // arrays match; only the record parts differ between OriginalRecord and Record.
                ContactNode recoldNode = ToNode(OriginalRecord);
                ContactNode recnewNode = ToNode(Record);

                // When the encoded picture data differs, the old node's icon is cleared before
                // both nodes go to the serializer; this string comparison is by value.
                if (recnewNode.icondata != recoldNode.icondata)
                    recoldNode.icon = null;

                // This overload receives the node type together with the new and the old node; how
                // it writes the pair is up to SimpleXmlSerializer.
                serializer.SerializeToNewChild(Node, typeof(ContactNode), recnewNode, recoldNode);
            }
            else if (this.ItemState == DataItemState.Deleted)
            {
                // For a Deleted contact, ContactRecord.ToNode fills in only the id, so the record
                // part of this node identifies the contact without its content.
                ContactNode recnewNode = ToNode(Record);
                // The returned element is not used.
                XmlElement tempElement = serializer.SerializeToNewChild(Node, recnewNode);
            }
            else
            {
                // Added, Unchanged and any other state serialize the current record through
                // ToNode().
                serializer.SerializeToNewChild(Node, ToNode());
            }
        }

        /// <summary>
        /// 获取一个新的 ContactNode 实例，该实例对象反映了当前数据集合的存储值和结构。
        /// </summary>
        public ContactNode ToNode()
        {
            // Uses the current record; Serialize calls the overload directly so it can also render
            // OriginalRecord.
            return ToNode(base.Record);
        }

        /// <summary>
        /// 获取一个新的 ContactNode 实例，该实例对象反映了当前数据集合的存储值和结构。该方法重载是以参数 record 指定备份记录的形式
        /// </summary>
        /// <param name="record">给定的联系人实体的备份</param>
        /// <returns>反映给定记录及各属性集合变动的联系人节点。</returns>
        public ContactNode ToNode(ContactRecord record)
        {
            // The contact's state, not the record's, decides which record fields are copied and
            // which entries GetSubChanges returns; each entry is then converted with its own
            // ItemState.
            DataItemState state = this.ItemState;

            // For Added or Modified this copies every scalar field; for any other state only the
            // id.
            ContactNode node = record.ToNode(state);

            if (this.groups != null)
            {
                List<GroupItem> groupList = new List<GroupItem>();
                foreach (ContactGroupProperty g in this.groups.GetSubChanges(state))
                {
                    groupList.Add(g.Record.ToNode(g.ItemState));
                }
                // An array is assigned only when at least one entry was produced, so a list with
                // nothing to send leaves its node field null instead of an empty array.
                if (groupList.Count > 0)
                    node.groups = groupList.ToArray();
            }

            if (this.phoneNumbers != null)
            {
                List<TextItem> numberList = new List<TextItem>();
                foreach (ContactNormalProperty number in this.phoneNumbers.GetSubChanges(state))
                {
                    numberList.Add(number.Record.ToNode(number.ItemState));
                    // As when loading, each number's label name is registered with the manager
                    // while the node is built; the returned label is not used.
                    IContactPropertyLabel label = factory.LabelCollection.CheckAdd(number.Name, PropertyLabelType.Number);
                }
                if (numberList.Count > 0)
                    node.numbers = numberList.ToArray();
            }

            if (this.emails != null)
            {
                List<TextItem> emailList = new List<TextItem>();
                foreach (ContactNormalProperty email in this.emails.GetSubChanges(state))
                {
                    emailList.Add(email.Record.ToNode(email.ItemState));
                    factory.LabelCollection.CheckAdd(email.Name, PropertyLabelType.Email);
                }
                if (emailList.Count > 0)
                    node.emails = emailList.ToArray();
            }

            if (this.iMAddresses != null)
            {
                List<TextItem> iMList = new List<TextItem>();
                foreach (ContactIMProperty iMAddresse in this.iMAddresses.GetSubChanges(state))
                {
                    // IM label names are registered under PropertyLabelType.Im on each conversion.
                    iMList.Add(iMAddresse.Record.ToNode(iMAddresse.ItemState));
                    IContactPropertyLabel label = factory.LabelCollection.CheckAdd(iMAddresse.Name, PropertyLabelType.Im);
                }
                if (iMList.Count > 0)
                    node.ims = iMList.ToArray();
            }

            if (this.addresses != null)
            {
                List<AddressItem> addreList = new List<AddressItem>();
                //对属性集合操作
                foreach (AddressProperty adrsItem in this.addresses.GetSubChanges(state))
                {
                    // Addresses convert through their own record's ToNode and register Address
                    // labels.
                    addreList.Add(adrsItem.Record.ToNode(adrsItem.ItemState));
                    //检查遍历到的地址类型在标签集合中是否已经添加，如果没有，就将其添加进来
                    IContactPropertyLabel label = factory.LabelCollection.CheckAdd(adrsItem.Name, PropertyLabelType.Address);
                }
                if (addreList.Count > 0)
                    node.addresses = addreList.ToArray();
            }

            if (this.organizations != null)
            {
                List<OrganizationItem> organStrucList = new List<OrganizationItem>();
                //对属性集合操作
                foreach (OrganizationProperty organItem in this.organizations.GetSubChanges(state))
                {
                    // Organizations follow the address pattern with Organization labels.
                    organStrucList.Add(organItem.Record.ToNode(organItem.ItemState));
                    //检查遍历到的组织类型在标签集合中是否已经添加，如果没有，就将其添加进来
                    IContactPropertyLabel label = factory.LabelCollection.CheckAdd(organItem.Name, PropertyLabelType.Organization);
                }
                if (organStrucList.Count > 0)
                    node.organizations = organStrucList.ToArray();
            }

            if (this.websites != null)
            {
                List<NamelessItem> websiteList = new List<NamelessItem>();

                foreach (ContactNormalProperty website in websites.GetSubChanges(state))
                {
                    // Websites use ToNamelessItem because their wire form is a NamelessItem, not a
                    // TextItem.
                    websiteList.Add(website.Record.ToNamelessItem(website.ItemState));
                }
                if (websiteList.Count > 0)
                    node.websites = websiteList.ToArray();
            }

            if (this.nickNames != null)
            {
                List<NamelessItem> nickNameList = new List<NamelessItem>();

                // Nicknames and notes carry no label name, so nothing is registered for them.
                foreach (StringProperty nickName in nickNames.GetSubChanges(state))
                {
                    nickNameList.Add(nickName.Record.ToNode(nickName.ItemState));
                }
                if (nickNameList.Count > 0)
                    node.nicknames = nickNameList.ToArray();
            }

            if (this.notes != null)
            {
                List<NamelessItem> noteList = new List<NamelessItem>();

                foreach (StringProperty note in this.notes.GetSubChanges(state))
                {
                    noteList.Add(note.Record.ToNode(note.ItemState));
                }
                if (noteList.Count > 0)
                    node.notes = noteList.ToArray();
            }

            if (this.dates != null)
            {
                List<TextItem> dateList = new List<TextItem>();
                //遍历属性集合（遍历所有记录）
                foreach (ContactDateProperty dateItem in this.dates.GetSubChanges(state))
                {
                    // Dates register their label names under PropertyLabelType.Dates, matching the
                    // load path.
                    dateList.Add(dateItem.Record.ToNode(dateItem.ItemState));
                    //检查遍历到的日期类型在标签集合中是否已经添加，如果没有，就将其添加进来
                    IContactPropertyLabel label = factory.LabelCollection.CheckAdd(dateItem.Name, PropertyLabelType.Dates);
                }
                if (dateList.Count > 0)
                    node.dates = dateList.ToArray();
            }

            if (this.sips != null)
            {
                List<TextItem> sipList = new List<TextItem>();

                foreach (ContactNormalProperty sip in this.sips.GetSubChanges(state))
                {
                    // SIP entries register their names as SipAddress labels, matching the load
                    // path.
                    sipList.Add(sip.Record.ToNode(sip.ItemState));
                    IContactPropertyLabel label = factory.LabelCollection.CheckAdd(sip.Name, PropertyLabelType.SipAddress);
                }
                if (sipList.Count > 0)
                    node.sip = sipList.ToArray();
            }

            // The returned node holds the record fields chosen by state and only those list arrays
            // that received entries.
            return node;
        }

        #endregion

        #region ContactRecord
        /// <summary>
        /// Field store for one contact, copied to and from the device's ContactNode by LoadFromNode
        /// and ToNode. logicid corresponds to the node's contactid, and dirty and favorited are
        /// booleans here but 0/1 integers on the node.
        /// </summary>
        public class ContactRecord : DataRecord
        {
            /// <summary>
            /// id starts as a random value from the shared generator and is replaced by the
            /// device's id when loaded or when an add reply is handled.
            /// </summary>
            public int id;
            public string sourceid;
            public int nameid;
            public int logicid;
            public int version;
            public string accountname;
            public string accounttype;
            /// <summary>
            /// fullName is copied from and to node.name; it is separate from name, whose parts map
            /// to givenname, middlename and familyname.
            /// </summary>
            public string fullName;
            public ContactName name;
            /// <summary>
            /// dirty is only carried through in the code shown: LoadFromNode reads it and ToNode
            /// writes it back.
            /// </summary>
            public bool dirty;
            public string formalName;
            public string picture;
            public byte[] pictureData;
            public string ringTone;
            public DateTime createTime;
            public DateTime modifyTime;
            public string prefix;
            public string suffix;
            public string givenPronunciation;
            public string familyPronunciation;
            public string middlePronunciation;
            public bool favorited;
            /// <summary>
            /// 构建该记录的默认构造方法
            /// </summary>
            public ContactRecord()
            {
                // Random is not thread-safe, so the shared instance is locked while drawing. Next
                // returns a value from 0 up to but not including Int32.MaxValue, so a new record's
                // id is never negative.
                lock (idGenerator) { this.id = idGenerator.Next(); }
            }

            /// <summary>
            /// Static and shared by all records; the static initializer runs before any constructor
            /// can use it.
            /// </summary>
            private static readonly Random idGenerator = new Random();

            /// <summary>
            /// 加载该记录的内容（用于解析响应的方法）
            /// </summary>
            /// <param name="factory">联系人管理器</param>
            /// <param name="node">设备响应的联系人节点</param>
            internal void LoadFromNode(ContactManager2 factory, ContactNode node)
            {
                // Every scalar field is overwritten from the node, including id, so the random id
                // from the constructor does not survive loading.
                this.id = node.id;
                this.sourceid = node.sourceid;
                this.nameid = node.nameid;
                this.logicid = node.contactid;
                this.accountname = node.accountname;
                this.accounttype = node.accounttype;
                this.version = node.version;
                this.name.First = node.givenname;
                this.name.Middle = node.middlename;
                this.name.Last = node.familyname;
                this.fullName = node.name;
                this.prefix = node.prefix;
                this.suffix = node.suffix;
                this.givenPronunciation = node.phoneticgiven;
                this.middlePronunciation = node.phoneticmiddle;
                this.familyPronunciation = node.phoneticfamily;
                this.ringTone = node.ringtone;
                this.picture = node.icon;
                // icondata is base64 text; if decoding throws, the message is traced and
                // pictureData keeps its previous value.
                if (node.icondata != null)
                {
                    try
                    {
                        this.pictureData = Convert.FromBase64String(node.icondata);
                    }
                    catch (Exception ex) { System.Diagnostics.Trace.WriteLine(ex.Message);}
                    
                }
                // Any nonzero dirty or stared value becomes true, so 2 gives true. ToNode writes
                // true back as 1, so nonzero values other than 1 do not round-trip.
                this.dirty = (node.dirty == 0) ? false : true;
                this.favorited = (node.stared == 0) ? false : true;
            }

            /// <summary>
            /// 重写继承于基类的克隆方法，克隆联系人数据记录的副本。
            /// </summary>
            /// <returns>返回一个新的 ContactRecord 对象的引用。</returns>
            public override object Clone()
            {
                // Defers entirely to DataRecord.Clone; no field is copied in this override.
                return base.Clone();
            }

            /// <summary>
            /// 获取一个新的 ContactNode 实例，该实例对象反映了当前数据集合的存储值和结构。在这里，这是一个转换过程，将当前存在于Record中的记录转换节点对象。
            /// </summary>
            /// <returns>将返回一个新的联系人节点，该值与当前联系人记录值相同。</returns>
            public ContactNode ToNode(DataItemState state)
            {
                ContactNode node = new ContactNode();
                // id is copied in every state, so even a Deleted or Unchanged record yields a node
                // that identifies the contact.
                node.id = this.id;               

                // Only Added and Modified records carry their content; in other states the
                // remaining node fields keep their defaults.
                if (state == DataItemState.Added || state == DataItemState.Modified)
                {

                    node.sourceid = this.sourceid;
                    node.nameid = this.nameid;
                    node.contactid = logicid;
                    node.accountname = this.accountname;
                    node.accounttype = this.accounttype;
                    node.version = this.version;
                    node.givenname = this.name.First;
                    node.middlename = this.name.Middle;
                    node.familyname = this.name.Last;
                    node.name = this.fullName;
                    node.prefix = this.prefix;
                    node.suffix = this.suffix;
                    node.phoneticgiven = this.givenPronunciation;
                    node.phoneticmiddle = this.middlePronunciation;
                    node.phoneticfamily = this.familyPronunciation;
                    node.ringtone = this.ringTone;
                    // icon and icondata travel together here; Serialize may later clear the old
                    // node's icon when the encoded data changed.
                    node.icon = this.picture;
                    // A null pictureData leaves icondata unset; the base64 conversion is wrapped
                    // the same way as the decoding in LoadFromNode.
                    if (this.pictureData != null)
                    {
                        try
                        {
                            node.icondata = System.Convert.ToBase64String(this.pictureData);
                        }
                        catch (Exception ex) { System.Diagnostics.Trace.WriteLine(ex.Message); }
                    }
                    // Booleans go back to the node as 0 for false and 1 for true.
                    node.dirty = (this.dirty == false) ? 0 : 1;
                    node.stared = (this.favorited == false) ? 0 : 1;
                }
                return node;
            }
            
        }
        #endregion
    }
}
