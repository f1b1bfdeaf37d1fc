/*
 * Describes a named formula made of an expression string, an algorithm type, an attached endpoint
 * configuration and a comment, serialized to XML and labelled for display by DisplayName. Name and
 * AlgorithmType are written as attributes and the rest as child elements.
 */
using System;
using System.Xml.Serialization;
using Torrozo.Core.Util;
using Torrozo.Core.UI.MVVM;
using System.Xml;
using System.ComponentModel;
using EPInterface;
using EPInterface.Datas;


namespace EPCommon.Model
{
    [XmlRoot("Formula")]
    public class Formula : NotifyPropertyChangedBase
    {
        private string name;
        private string expression;
        private string comment;
        private bool isRefs;

        private EndpointItem endpoint;

        private AlgorithmType algorithmType;

        [XmlAttribute("Name")]
        [DisplayName("Name")]
        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }

        [XmlElement("Expression")]
        [DisplayName("Expression")]
        public string Expression 
        {
            get { return expression; }
            set { SetProperty(ref expression, value); }
        }

        [XmlAttribute("AlgorithmType")]
        [DisplayName("Algorithm Type")]
        public AlgorithmType AlgorithmType
        {
            get { return algorithmType; }
            set { SetProperty(ref algorithmType, value); }
        }

        /// <summary>
        /// The nested EndpointItem is written as an Endpoint child element, and this element name
        /// takes precedence over EndpointItem's own XmlRoot.
        /// </summary>
        [XmlElement("Endpoint")]
        [DisplayName("End Point")]
        public EndpointItem Endpoint
        {
            get { return endpoint; }
            set { SetProperty(ref endpoint, value); }
        }

        [XmlElement("Comment")]
        [DisplayName("Comment")]
        public string Comment
        {
            get { return comment; }
            set { SetProperty(ref comment, value); }
        }

        /// <summary>
        /// XmlIgnore keeps this flag out of saved files, so it reads false after loading.
        /// </summary>
        [XmlIgnore]
        public bool IsRefs
        {
            get { return isRefs; }
            set { SetProperty(ref isRefs, value); }
        }

        public Formula()
        {
            // A new formula starts with an empty endpoint; on load, XmlSerializer replaces it only
            // when an Endpoint element is present.
            Endpoint = new EndpointItem();
        }
    }
}
