/*
 * Script variable definition, serialized as a Var element with Name as an attribute and Slop,
 * InitValue and Comment as child elements. Each setter assigns through the base class's
 * SetProperty so that bound views are told of changes.
 */
using System.Xml.Serialization;
using Torrozo.Core.UI.MVVM;

namespace EPCommon.Model
{
    [XmlRoot("Var")]
    public class Variant : NotifyPropertyChangedBase
    {
        private string name;
        private int slop;
        private string initValue;
        private string comment;

        [XmlAttribute("Name")]
        public string Name
        {
            get { return name; }
            set
            {
                SetProperty(ref name, value);
            }
        }

        [XmlElement("Slop")]
        public int Slop
        {
            get { return slop; }
            set { SetProperty(ref slop, value); }
        }

        [XmlElement("InitValue")]
        public string InitValue
        {
            get { return initValue; }
            set { SetProperty(ref initValue, value); }
        }

        [XmlElement("Comment")]
        public string Comment
        {
            get { return comment; }
            set { SetProperty(ref comment, value); }
        }

    }
}
