using NothingEngine.Pathing.AStar;

namespace NothingEngine.Pathing.AStar
{
    /// <summary>
    /// Undetermined is the first member, so a default NodeState value means the node is in neither
    /// list.
    /// </summary>
    public enum NodeState
    {
        /// <summary>
        /// its state is unknown.  not yet in the open list or 
        /// closed list.
        /// </summary>
        Undetermined,
        /// <summary>
        /// current node is in the open list
        /// </summary>
        Opened,
        /// <summary>
        /// current node is in the closed list
        /// </summary>
        Closed
    }
}
