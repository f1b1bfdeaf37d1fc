/*
 * Defines a named wavelength region bounded by WaveMin and WaveMax, with a filter time and a
 * comment. It is serialized to XML with Name as an attribute and the other values as child
 * elements.
 */
using System.Xml.Serialization;
using Torrozo.Core.UI.MVVM;
using System.ComponentModel;

namespace EPCommon.Model
{
    [XmlRoot("Region")]
    public class Region : NotifyPropertyChangedBase
    {
        private string name;
        /// <summary>
        /// Both bounds are ushort, so each is limited to the range 0 to 65535.
        /// </summary>
        private ushort waveMin;
        private ushort waveMax;
        private long filterTime;
        private string comment;

        [XmlAttribute("Name")]
        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }

        [XmlElement("WaveMin")]
        [DisplayName("Min Wavelength")]
        public ushort WaveMin 
        {
            get { return waveMin; }
            set { SetProperty(ref waveMin, value); }        
        }

        [XmlElement("WaveMax")]
        [DisplayName("Max Wavelength")]
        public ushort WaveMax 
        {
            get { return waveMax; }
            set { SetProperty(ref waveMax, value); }
        }

        [XmlElement("FilterTime")]
        [DisplayName("Filter time (ms)")]
        public long FilterTime 
        {
            get { return filterTime; }
            set { SetProperty(ref filterTime, value); }
        }

        [XmlElement("Comment")]
        [DisplayName("Comment")]
        public string Comment
        {
            get { return comment; }
            set { SetProperty(ref comment, value); }
        }

        public Region()
        {
            // The default is set on the field, so 3000 ms applies to new regions and to loaded
            // regions whose XML has no FilterTime element.
            filterTime = 3000;        
        }

    }
}
