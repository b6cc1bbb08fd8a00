/*
 * Holds an id and a display title for an album, artist or genre; a title equal to UnknownCategory
 * leaves the title null.
 */
namespace ZALRELIN.Device.Android
{
    public class MusicCategory : IAudioCategory, IIntIdKeyDataItem
    {
        #region Fields

        int _id;
        string _title;
        /// <summary>
        /// Also matched against node names in MusicRecord.Load(MediaNode).
        /// </summary>
        public const string UnknownCategory = "<unknown>";

        #endregion

        #region Ctors

        public MusicCategory(int id, string title)
        {
            _id = id;
            if (title != MusicCategory.UnknownCategory)
                _title = title;
        }

        #endregion

        #region IMediaCategory Members

        public int Id
        {
            get { return _id; }
        }

        public string Title
        {
            get { return _title; }
        }

        #endregion
    }
}
