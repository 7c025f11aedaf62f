/*
 * Shared base of key and value nodes: an Id, a kind tag set by subclasses, and an abstract path,
 * name and removal flag.
 */
namespace VALVINEX.Common.RegFileParser.RegistryNodes
{
    public abstract class RegistryNodeType
    {
        public string Id { get; set; }

        public NodeType ItemType { get; protected set; }

        public abstract string FullPath { get; }

        public abstract string Name { get; set; }

        public abstract bool IsRemove { get; set; }
    }
}
