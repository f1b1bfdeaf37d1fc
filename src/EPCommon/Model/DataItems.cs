/*
 * Defines the endpoint settings record that is serialized to XML as an EndpointItem element. Name
 * is written as an attribute and every other setting as a child element, and each setter routes
 * through the base class's SetProperty.
 */
using System;
using System.Xml.Serialization;
using Torrozo.Core.Util;
using Torrozo.Core.UI.MVVM;
using System.Xml;
using EPInterface;
using EPInterface.Datas;

namespace EPCommon.Model
{
    [XmlRoot("EndpointItem")]
    public class EndpointItem : NotifyPropertyChangedBase
    {
        /// <summary>
        /// The timing and value fields have no unit or range checks here, so the setters accept any
        /// value, including negative ones.
        /// </summary>
        private string name;

        private long filterTime;
        private double threshold;
        private long validationTime;
        private double validationValue;

        private long postponeTime;
        private long timeWindow;
        private long bandTime;
        private long minimalTime;
        private string comment;

        [XmlAttribute("Name")]
        public string Name
        {
            get { return name; }
            set
            {
                // Surrounding whitespace is trimmed before storing, so a name such as " A1 " is
                // kept as "A1"; assigning null throws, because Trim is called on it.
                SetProperty(ref name, value.Trim());
            }
        }

        [XmlElement("FilterTime")]
        public long FilterTime
        {
            get { return filterTime; }
            set { SetProperty(ref filterTime, value); }
        }

        [XmlElement("Threshold")]
        public double Threshold
        {
            get { return threshold; }
            set { SetProperty(ref threshold, value); }
        }

        [XmlElement("ValidationTime")]
        public long ValidationTime
        {
            get { return validationTime; }
            set { SetProperty(ref validationTime, value); }
        }

        [XmlElement("ValidationValue")]
        public double ValidationValue
        {
            get { return validationValue; }
            set { SetProperty(ref validationValue, value); }
        }

        [XmlElement("PostponeTime")]
        public long PostponeTime
        {
            get { return postponeTime; }
            set { SetProperty(ref postponeTime, value); }
        }
        [XmlElement("TimeWindow")]
        public long TimeWindow
        {
            get { return timeWindow; }
            set { SetProperty(ref timeWindow, value); }
        }

        [XmlElement("BandTime")]
        public long BandTime
        {
            get { return bandTime; }
            set { SetProperty(ref bandTime, value); }
        }

        [XmlElement("MinimalTime")]
        public long MinimalTime
        {
            get { return minimalTime; }
            set { SetProperty(ref minimalTime, value); }
        }

        [XmlElement("Comment")]
        public string Comment
        {
            get { return comment; }
            set { SetProperty(ref comment, value); }
        }


        /// <summary>
        /// XmlSerializer needs this parameterless constructor; all fields start at zero or null, so
        /// Name stays null until it is set.
        /// </summary>
        public EndpointItem()
        { }

        /// <summary>
        /// Used when the item is rendered as text, and returns null while Name is unset.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
