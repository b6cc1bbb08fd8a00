/*
 * Keeps the catalogue of labels used to name contact fields such as phone numbers, addresses,
 * dates, emails, organizations and IM entries. Each label pairs a numeric id and a key name with
 * display text from ML.GetText. The list is seeded with preset labels per type, and name-only
 * labels can be added at run time as User kind. Lookups go by id and exact type, by name with type
 * and kind tested as flags, or by a string that is first tried as a number. ContactPropertyLabel
 * is the immutable entry the list holds.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using ZALRELIN.Device.Android.Protocols.Packets;
using DORLAVIO.Localization;

namespace ZALRELIN.Device.Android {
    public class ContactPropertyLabelList : List<IContactPropertyLabel>, IContactPropertyLabelList {
        /// <summary>
        /// Ids are unique only within one label type: Home is 1 for numbers, addresses and emails
        /// alike. Display texts come from ML.GetText, with the English name as the second argument.
        /// </summary>
        public ContactPropertyLabelList() {
            this.Add(1, "Home", ML.GetText("INF_Home", "Home"), PropertyLabelType.Number);
            this.Add(2, "Mobile", ML.GetText("INF_Mobile", "Mobile"), PropertyLabelType.Number);
            // Cell shares id 2 and the INF_Mobile text key with Mobile. Find by id returns the
            // first match, so id 2 for numbers resolves to Mobile.
            this.Add(2, "Cell", ML.GetText("INF_Mobile", "Cell"), PropertyLabelType.Number);
            this.Add(3, "Work", ML.GetText("INF_Work", "Work"), PropertyLabelType.Number);
            this.Add(4, "Work Fax", ML.GetText("INF_WorkFax", "Work Fax"), PropertyLabelType.Number);
            this.Add(5, "Home Fax", ML.GetText("INF_HomeFax", "Home Fax"), PropertyLabelType.Number);
            this.Add(6, "Pager", ML.GetText("INF_Pager", "Pager"), PropertyLabelType.Number);
            this.Add(7, "Other", ML.GetText("INF_Other", "Other"), PropertyLabelType.Number);
            this.Add(8, "Callback", ML.GetText("INF_CallBack", "Callback"), PropertyLabelType.Number);
            this.Add(9, "Car", ML.GetText("INF_Car", "Car"), PropertyLabelType.Number);
            this.Add(10, "Company Main", ML.GetText("INF_CompanyMain", "Company Main"), PropertyLabelType.Number);
            this.Add(11, "Isdn", ML.GetText("INF_Isdn", "Isdn"), PropertyLabelType.Number);
            this.Add(12, "Main", ML.GetText("INF_Main", "Main"), PropertyLabelType.Number);
            this.Add(13, "Other Fax", ML.GetText("INF_OtherFax", "Other Fax"), PropertyLabelType.Number);
            this.Add(14, "Radio", ML.GetText("INF_Radio", "Radio"), PropertyLabelType.Number);
            this.Add(15, "Telex", ML.GetText("INF_Telex", "Telex"), PropertyLabelType.Number);
            this.Add(16, "TTY TDD", ML.GetText("INF_TTYTDD", "TTY TDD"), PropertyLabelType.Number);
            this.Add(17, "Work Mobile", ML.GetText("INF_WorkMobile", "Work Mobile"), PropertyLabelType.Number);
            this.Add(18, "Work Pager", ML.GetText("INF_WorkPager", "Work Pager"), PropertyLabelType.Number);
            this.Add(19, "Assistant", ML.GetText("INF_Assistant", "Assistant"), PropertyLabelType.Number);
            this.Add(20, "MMS", ML.GetText("INF_MMS", "MMS"), PropertyLabelType.Number);

            this.Add(1, "Home", ML.GetText("INF_Home", "Home"), PropertyLabelType.Address);
            this.Add(2, "Work", ML.GetText("INF_Work", "Work"), PropertyLabelType.Address);
            this.Add(3, "Other", ML.GetText("INF_Other", "Other"), PropertyLabelType.Address);
            this.Add(4, "Mobile", ML.GetText("INF_Mobile", "Mobile"), PropertyLabelType.Address);

            // IM provider ids begin at 0, while the other types begin at 1.
            this.Add(0, "AIM", ML.GetText("INF_AIM", "AIM"), PropertyLabelType.IMProviders);
            this.Add(1, "MSN", ML.GetText("INF_MSN", "MSN"), PropertyLabelType.IMProviders);
            this.Add(2, "Yahoo", ML.GetText("INF_Yahoo", "Yahoo"), PropertyLabelType.IMProviders);
            this.Add(3, "Skype", ML.GetText("INF_Skype", "Skype"), PropertyLabelType.IMProviders);
            this.Add(4, "QQ", ML.GetText("INF_QQ", "QQ"), PropertyLabelType.IMProviders);
            this.Add(5, "Google Talk", ML.GetText("INF_GoogleTalk", "Google Talk"), PropertyLabelType.IMProviders);
            this.Add(6, "ICQ", ML.GetText("INF_ICQ", "ICQ"), PropertyLabelType.IMProviders);
            this.Add(7, "Jabber", ML.GetText("INF_Jabber", "Jabber"), PropertyLabelType.IMProviders);
            this.Add(8, "Netmeeting", ML.GetText("INF_Netmeeting", "Netmeeting"), PropertyLabelType.IMProviders);

            // Ids here are not in list order: Birthday is 3 and Other is 2.
            this.Add(1, "Anniversary", ML.GetText("INF_Anniversary", "Anniversary"), PropertyLabelType.Dates);
            this.Add(3, "Birthday", ML.GetText("INF_Birthday", "Birthday"), PropertyLabelType.Dates);
            this.Add(2, "Other", ML.GetText("INF_Other", "Other"), PropertyLabelType.Dates);

            this.Add(1, "Home", ML.GetText("INF_Home", "Home"), PropertyLabelType.Email);
            this.Add(2, "Work", ML.GetText("INF_Work", "Work"), PropertyLabelType.Email);
            this.Add(3, "Other", ML.GetText("INF_Other", "Other"), PropertyLabelType.Email);

            this.Add(1, "Work", ML.GetText("INF_Work", "Work"), PropertyLabelType.Organization);
            this.Add(2, "Other", ML.GetText("INF_Other", "Other"), PropertyLabelType.Organization);

            this.Add(1, "Home", ML.GetText("INF_Home", "Home"), PropertyLabelType.Im);
            this.Add(2, "Work", ML.GetText("INF_Work", "Work"), PropertyLabelType.Im);
            this.Add(3, "Other", ML.GetText("INF_Other", "Other"), PropertyLabelType.Im);
        }

        /// <summary>
        /// Labels added with PropertyLabelKind.User are found only by name lookups that include
        /// Custom.
        /// </summary>
        public ContactPropertyLabel Add(int id, string labelName, string dispName, PropertyLabelType labelType, PropertyLabelKind kind) {
            ContactPropertyLabel tag = new ContactPropertyLabel(id, labelName, dispName, labelType, kind);
            this.Add(tag);
            return tag;
        }

        #region IContactPropertyLabelList Members

        /// <summary>
        /// Explicit interface form, so callers of the interface get the same label the public
        /// overload returns.
        /// </summary>
        IContactPropertyLabel IContactPropertyLabelList.Add(int id, string labelName, string dispName, PropertyLabelType labelType, PropertyLabelKind kind) {
            return this.Add(id, labelName, dispName, labelType, kind);
        }

        /// <summary>
        /// Labels added without a kind are presets.
        /// </summary>
        public ContactPropertyLabel Add(int id, string labelName, string dispName, PropertyLabelType labelType) {
            return this.Add(id, labelName, dispName, labelType, PropertyLabelKind.Preset);
        }

        /// <summary>
        /// Returns the first label whose id matches and whose type equals type exactly, not by a
        /// flag test, or null.
        /// </summary>
        public IContactPropertyLabel Find(int id, PropertyLabelType type) {
            foreach (IContactPropertyLabel tag in this) {
                if (tag.Id == id) {
                    if (tag.LabelType == type)
                        return tag;
                }
            }
            return null;
        }

        /// <summary>
        /// A numeric string such as "3" goes to the id lookup. Any other string is matched by name
        /// across preset and user labels.
        /// </summary>
        public IContactPropertyLabel Find(string idName, PropertyLabelType type) {
            int id;
            if (Int32.TryParse(idName, out id))
                return this.Find(id, type);
            else
                return this.Find(idName, type, PropertyLabelKind.Preset | PropertyLabelKind.User);
        }

        public IContactPropertyLabel Find(string name, PropertyLabelType type, PropertyLabelKind kind) {
            foreach (IContactPropertyLabel tag in this) {
                // Type and kind are tested as flags, so PropertyLabelType.All matches any label
                // type. The name match ignores case.
                if ((tag.LabelType & type) != 0 && (tag.Kind & kind) != 0) {
                    if (String.Compare(name, tag.LabelName, true) == 0)
                        return tag;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null for a null, empty or numeric name, which leaves numbers to the preset ids.
        /// Otherwise it reuses a user label with the same name regardless of case, or adds one. A
        /// failed TryParse leaves id at 0, so every label added here has id 0, type All and its
        /// name as display text.
        /// </summary>
        public IContactPropertyLabel CheckAdd(string name, PropertyLabelType labelType) {
            int id = 0;
            if (!String.IsNullOrEmpty(name)) {
                if (!int.TryParse(name, out id)) {
                    IContactPropertyLabel customTag = this.Find(name, PropertyLabelType.All, PropertyLabelKind.User);
                    if (customTag == null)
                        customTag = this.Add(id, name, name, PropertyLabelType.All, PropertyLabelKind.User);
                    return customTag;
                }
            }

            return null;
        }

        /// <summary>
        /// Gives the display text of the first label with this id and exactly this type, or an
        /// empty string; for example, id 3 with Email yields the Other text.
        /// </summary>
        public string GetLabelName(int id, PropertyLabelType type) {
            foreach (IContactPropertyLabel label in this) {
                if (label.Id == id) {
                    switch (label.LabelType) {
                        default:
                            if (label.LabelType == type)
                                return label.Name;
                            break;
                    }
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Only numeric strings are resolved; a name such as a custom label's text returns an empty
        /// string.
        /// </summary>
        public string GetLabelName(string idName, PropertyLabelType type) {
            int id;
            if (Int32.TryParse(idName, out id)) {
                foreach (IContactPropertyLabel label in this) {
                    if (label.Id == id) {
                        switch (label.LabelType) {
                            default:
                                if (label.LabelType == type)
                                    return label.Name;
                                break;
                        }
                    }
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// A label is taken when it has every flag of type. A label is skipped when its display
        /// text equals that of the label taken just before it, so only adjacent repeats are
        /// removed, such as Cell after Mobile when both show the same text. Because the comparison
        /// starts from an empty string, a first label with empty display text is skipped too.
        /// </summary>
        public IContactPropertyLabel[] GetLabels(PropertyLabelType type) {
            List<IContactPropertyLabel> labels = new List<IContactPropertyLabel>();
            string otherLabel = String.Empty;
            foreach (IContactPropertyLabel label in this) {
                if ((label.LabelType & type) == type) {
                    if (label.Name != otherLabel) {
                        otherLabel = label.Name;
                        labels.Add(label);
                    }
                }
            }
            return labels.ToArray();
        }

        IContactPropertyLabel IContactPropertyLabelList.this[int index] {
            get { return base[index]; }
        }

        #endregion
    }

    /// <summary>
    /// One immutable label: Name is the display text, and LabelName is the key that name lookups
    /// match against.
    /// </summary>
    public class ContactPropertyLabel : IContactPropertyLabel {
        private int id;
        private string labelName, dispName;
        private PropertyLabelType labelType;
        private PropertyLabelKind kind;

        public ContactPropertyLabel(int id, string labelName, string dispName, PropertyLabelType labelType, PropertyLabelKind kind) {
            this.id = id;
            this.labelName = labelName;
            this.dispName = dispName;
            this.labelType = labelType;
            this.kind = kind;
        }

        #region IContactPropertyLabel Members

        public int Id {
            get { return this.id; }
        }

        public string Name {
            get { return this.dispName; }
        }

        public string LabelName {
            get { return this.labelName; }
        }

        public PropertyLabelType LabelType {
            get { return this.labelType; }
        }

        public PropertyLabelKind Kind {
            get { return this.kind; }
        }

        #endregion

        /// <summary>
        /// Returns the display text, so the label shows as that text wherever it is converted to a
        /// string.
        /// </summary>
        public override string ToString() {
            return this.dispName;
        }

    }
}
