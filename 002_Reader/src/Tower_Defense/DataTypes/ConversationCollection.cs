using System.Collections.Generic;

namespace Tower_Defense.DataTypes
{
    public class ConversationCollection
    {
        #region Variables

        /// <summary>
        /// Records keyed by conversation id.
        /// </summary>
        public Dictionary<string, ConversationCollectionRecord> collection;


        #endregion

        #region Constructors

        public ConversationCollection()
        {
            // The dictionary starts empty and is never null after construction.
            this.collection = new Dictionary<string, ConversationCollectionRecord>();
        }

        #endregion
    }

    /// <summary>
    /// One conversation entry: its lookup id, its asset file name and its parsed node data.
    /// </summary>
    public class ConversationCollectionRecord
    {
        #region Variables

        /*
         * The id of the conversation. 
         * Used so the conversation can be looked up faster.
         */
        public string ConversationId;

        /*
         * The name of the conversation asset file.
         */
        public string AssetId;

        /*
         * The data of the conversation
         */
        public TowerDefenseConversationNode Conversation;


        #endregion

        #region Constructors
        /// <summary>
        /// By default, initialize all objects to string.empty if they are strings
        /// and new objects if they are objects.
        /// </summary>
        public ConversationCollectionRecord()
        {
            // Empty strings rather than null let callers compare or print these fields without
            // null checks.
            this.ConversationId = "";
            this.AssetId = "";

            // The conversation is never null after construction.
            this.Conversation = new TowerDefenseConversationNode();
        }


        #endregion
    }
}
