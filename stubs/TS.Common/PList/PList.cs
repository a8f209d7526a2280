// Stand-in for the outside TS.Common library (PList parser): reads XML, binary and ASCII property lists
// through the plist-cil package and hands them back as the node tree the callers read.
using System;
using System.IO;
using Claunia.PropertyList;
using TS.Common.PList.Nodes;

namespace TS.Common.PList
{
    public static class PList
    {
        /// <summary>Reads the stream from its current position.</summary>
        public static PNode Load(Stream stream)
        {
            return ToNode(PropertyListParser.Parse(stream));
        }

        private static PNode ToNode(NSObject obj)
        {
            switch (obj)
            {
                case NSDictionary dict:
                    var node = new DictionaryNode();
                    foreach (var pair in dict)
                    {
                        node[pair.Key] = ToNode(pair.Value);
                    }
                    return node;
                case NSArray array:
                    var list = new ArrayNode();
                    foreach (var item in array)
                    {
                        list.Add(ToNode(item));
                    }
                    return list;
                case NSString str:
                    return new StringNode { Value = str.Content };
                case NSDate date:
                    return new DateNode { Value = date.Date };
                case NSNumber number when number.GetNSNumberType() == NSNumber.BOOLEAN:
                    return new BooleanNode { Value = number.ToBool() };
                case NSNumber number when number.GetNSNumberType() == NSNumber.INTEGER:
                    return new IntegerNode { Value = number.ToLong() };
                case NSNumber number:
                    return new RealNode { Value = number.ToDouble() };
                case NSData data:
                    return new DataNode { Value = data.Bytes };
                default:
                    return new StringNode { Value = obj?.ToString() };
            }
        }
    }
}
