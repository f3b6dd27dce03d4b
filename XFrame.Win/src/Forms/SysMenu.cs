/*
 * Copies six attributes of one menu XML node into string properties.
 */
using System.Xml;

namespace XFrame.Win.Forms
{
    /// <summary>
    /// One entry of Config/Menu.config, read from the node's attributes.
    /// </summary>
    public class SysMenu
    {
        public SysMenu(XmlNode node)
        {
            ID = Attribute(node, "id");
            Name = Attribute(node, "name");
            Assembly = Attribute(node, "assembly");
            Class = Attribute(node, "class");
            Parameter = Attribute(node, "parameter");
            Mode = Attribute(node, "mode");
        }

        private static string Attribute(XmlNode node, string name)
        {
            // Nodes that are not elements have null Attributes; that case and a missing attribute
            // both give "", so none of the properties is null after construction.
            XmlAttribute attribute = node.Attributes == null ? null : node.Attributes[name];
            return attribute == null ? "" : attribute.Value;
        }

        public string ID { get; set; }
        public string Name { get; set; }
        public string Assembly { get; set; }
        public string Class { get; set; }
        public string Parameter { get; set; }
        public string Mode { get; set; }
    }
}
