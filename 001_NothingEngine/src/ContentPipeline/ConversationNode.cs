using System.Collections.Generic;

namespace NothingEngine.ContentPipeline
{
    /// <summary>
    /// A node of a conversation tree: its text, the scripts run before and after it, and its responses.
    /// </summary>
    public class ConversationNode
    {
        #region Fields
        public string ConversationID;
        public bool Prefunction;
        public string PrefunctionName;
        public string PrefunctionParams;
        public string PreResultCondition;
        public bool Postfunction;
        public string PostfunctionName;
        public string PostfunctionParams;
        public string PostResultCondition;
        public string NodeText;

        /// <summary>
        /// The nodes that follow this one.
        /// </summary>
        public List<ConversationNode> children = new List<ConversationNode>();
        #endregion Fields

        #region Methods
        /// <summary>
        /// No check is made for duplicates or cycles. A node reachable from itself makes FindChild
        /// recurse without end.
        /// </summary>
        public void AddChild(ConversationNode node)
        {
            children.Add(node);
        }

        /// <summary>
        /// Finds the node with the conversation id in this tree, this node included.
        /// </summary>
        public ConversationNode FindChild(string conversationID)
        {
            // The search is depth-first: this node, then its children in list order. The first
            // match wins, and the result is null when there is none.
            if (ConversationID == conversationID)
            {
                return this;
            }
            foreach (ConversationNode child in children)
            {
                ConversationNode found = child.FindChild(conversationID);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
        #endregion Methods
    }
}
