namespace TALLENEX.GalveVo.Framework.LogicEngine
{
    /// <summary>
    /// Defines an ID mapping
    /// </summary>
    public class ACIdHelper
    {
        /// <summary>
        /// Gets or sets the destination row id.
        /// </summary>
        /// <value>The destination row id.</value>
        public long DestinationRowId
        {
            // Maps a row in the source entity to its row at the destination; all three ids are 0
            // until set.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the source row id.
        /// </summary>
        /// <value>The source row id.</value>
        public long SourceRowId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the source entity id.
        /// </summary>
        /// <value>The source entity id.</value>
        public long SourceEntityId
        {
            get;
            set;
        }
    }
}
