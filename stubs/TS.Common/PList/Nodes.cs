// Stand-in for the outside TS.Common library: the property-list node types (TS.Common.PList.Nodes).
using System;
using System.Collections.Generic;

namespace TS.Common.PList.Nodes
{
    public abstract class PNode
    {
    }

    public class DictionaryNode : PNode
    {
        private readonly Dictionary<string, PNode> _items = new Dictionary<string, PNode>();

        public PNode this[string key]
        {
            get { return _items[key]; }
            set { _items[key] = value; }
        }

        public ICollection<string> Keys => _items.Keys;

        public bool TryGetValue(string key, out PNode value)
        {
            return _items.TryGetValue(key, out value);
        }
    }

    public class ArrayNode : PNode
    {
        public List<PNode> Items { get; } = new List<PNode>();

        public void Add(PNode node)
        {
            Items.Add(node);
        }
    }

    public class StringNode : PNode
    {
        public string Value { get; set; }
    }

    public class DateNode : PNode
    {
        public DateTime Value { get; set; }
    }

    public class BooleanNode : PNode
    {
        public bool Value { get; set; }
    }

    public class IntegerNode : PNode
    {
        public long Value { get; set; }
    }

    public class RealNode : PNode
    {
        public double Value { get; set; }
    }

    public class DataNode : PNode
    {
        public byte[] Value { get; set; }
    }
}
