/*
 * Timing settings of a script, serialized as attributes of a Parameters element and shown with
 * millisecond labels. The constructor sets the defaults: normalize time 0, delay 3000, integration
 * time 100 and event trigger control enabled.
 */
using Torrozo.Core.UI.MVVM;
using System.Xml.Serialization;
using System.ComponentModel;

namespace EPCommon.Model.Scripts
{
    [XmlRoot("Parameters")]
    public class Parameters : NotifyPropertyChangedBase
    {
        private int normalizeTime;
        private int delayTime;
        private int integrationTime;

        /// <summary>
        /// Plain auto-property that raises no change notification. XmlSerializer still writes it,
        /// as a child element, because it has no attribute mapping.
        /// </summary>
        public bool EnableEPDEventTriggerControl { get; set; }
     
        [XmlAttribute("NormalizeTime")]
        [DisplayName("Normalize Time(ms)")]
        public int NormalizeTime
        {
            get { return normalizeTime; }
            set { SetProperty(ref normalizeTime, value); }
        }

        [XmlAttribute("DelayTime")]
        [DisplayName("Delay Time(ms)")]
        public int DelayTime
        {
            get { return delayTime; }
            set { SetProperty(ref delayTime, value); }
        }

        [XmlAttribute("IntegrationTime")]
        [DisplayName("Integration Time(ms)")]
        public int IntegrationTime
        {
            get { return integrationTime; }
            set { SetProperty(ref integrationTime, value); }
        }

        public Parameters()
        {
            normalizeTime = 0; //统一为0，保留这个属性备用
            delayTime = 3000;   //使用默认值 3000
            integrationTime = 100;  //使用默认值 100
            EnableEPDEventTriggerControl = true;
        }

    }
}
