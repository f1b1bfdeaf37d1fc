/*
 * Holds a named sequence entry of a SequenceType, with its content text and a comment, serialized
 * to XML with Name as an attribute and the rest as child elements.
 */
using System;
using System.Xml.Serialization;
using Torrozo.Core.UI.MVVM;

namespace EPCommon.Model
{
    [XmlRoot("Sequence")]
    public class Sequence : NotifyPropertyChangedBase
    {
        private string name;
        private SequenceType type;
        private string content;
        private string comment;

        [XmlAttribute("Name")]
        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }

        /// <summary>
        /// XmlSerializer writes the enum by member name, and with no constructor Type starts at the
        /// enum's zero value.
        /// </summary>
        [XmlElement("Type")]
        public SequenceType Type
        {
            get { return type; }
            set { SetProperty(ref type, value); }
        }

        [XmlElement("Content")]
        public string Content
        {
            get { return content; }
            set { SetProperty(ref content, value); }
        }

        [XmlElement("Comment")]
        public string Comment
        {
            get { return comment; }
            set { SetProperty(ref comment, value); }
        }

    }
}
