/*
 * Defines the XML-serialized shape of a script model: parameters plus observable lists of regions,
 * variants, formulas and sequences, each raising change notifications through SetProperty.
 * ScriptModel.InitScripts reads this shape. ScriptModelDefineCollection groups UI models. After
 * loading, its Rreconstruction restores the fields that XML does not store: each model's Uid,
 * Parent and Command. UIScriptModelDefine adds that identity and can clone itself through an XML
 * round trip.
 */
using Torrozo.Core.UI.MVVM;
using Torrozo.Core.Util;
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace EPCommon.Model.Scripts
{
    [XmlRoot("ScriptModel")]
    public class ScriptModelDefine : NotifyPropertyChangedBase
    {
        private ObservableCollection<Region> regions;
        private ObservableCollection<Variant> variants;
        private ObservableCollection<Formula> formulas;
        private ObservableCollection<Sequence> sequences;
        private Parameters parameters;
        /// <summary>
        /// The parameterless constructor, which XmlSerializer needs, starts with empty collections
        /// rather than null ones.
        /// </summary>
        public ScriptModelDefine()
        {
            parameters = new Parameters();
            regions = new ObservableCollection<Region>();
            variants = new ObservableCollection<Variant>();
            formulas = new ObservableCollection<Formula>();
            sequences = new ObservableCollection<Sequence>();
        }

        /// <summary>
        /// The value of template is never read. Any call yields a minimal working model: region R1,
        /// formula EP1 over R1, and an IF on EP1.Trigger whose body sets EndPoint, which
        /// InitScripts folds into a single command.
        /// </summary>
        public ScriptModelDefine(bool template)
        {
            parameters = new Parameters();
            regions = new ObservableCollection<Region>()
            {
                new Region(){Name="R1",FilterTime=3000}
            };
            variants = new ObservableCollection<Variant>();
            formulas = new ObservableCollection<Formula>()
            {
                new Formula(){Name="EP1",Expression="R1",Endpoint=new EndpointItem() {  FilterTime=3000} }
            };
            sequences = new ObservableCollection<Sequence>()
            {
                 new Sequence{Name="L1",Type=SequenceType.IF,Content="EP1.Trigger"},
                 new Sequence{Name="L2",Type=SequenceType.EQU, Content= "EndPoint = true"}
            };
        }

        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlElement("Parameters")]
        public Parameters Param { get { return parameters; } set { SetProperty(ref parameters, value); } }

        [XmlArray("Regions"), XmlArrayItem("Region")]
        public ObservableCollection<Region> Regions { get { return regions; } set { SetProperty(ref regions, value); } }

        [XmlArray("Variants"), XmlArrayItem("Variant")]
        public ObservableCollection<Variant> Variants { get { return variants; } set { SetProperty(ref variants, value); } }

        [XmlArray("Formulas"), XmlArrayItem("Formula")]
        public ObservableCollection<Formula> Formulas { get { return formulas; } set { SetProperty(ref formulas, value); } }

        [XmlArray("Sequences"), XmlArrayItem("Sequence")]
        public ObservableCollection<Sequence> Sequences { get { return sequences; } set { SetProperty(ref sequences, value); } }
    }
    /// <summary>
    /// Name, FileName and Command are not written to XML, so after loading they stay empty until
    /// they are set again.
    /// </summary>
    [XmlRoot("ScriptModel")]
    public class ScriptModelDefineCollection : NotifyPropertyChangedBase
    {
        private ObservableCollection<UIScriptModelDefine> models;
        private string name;
        private string fileName;
        [XmlIgnore]
        public System.Windows.Input.ICommand Command { get; set; }

        public ScriptModelDefineCollection()
        {
            Models = new ObservableCollection<UIScriptModelDefine>();
        }

        [XmlIgnore]
        public string FileName
        {
            get
            {
                return fileName;
            }
            set
            {
                SetProperty(ref fileName, value);
            }
        }
        [XmlIgnore]
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                SetProperty(ref name, value);
            }
        }
        [XmlArray("Models"), XmlArrayItem("ScriptModelDefine")]
        public ObservableCollection<UIScriptModelDefine> Models
        {
            get
            {
                return models;
            }
            set
            {
                SetProperty(ref models, value);
            }
        }

        /// <summary>
        /// Re-links every model to this collection with a new Uid and the given command. Call it
        /// after deserialization, before any model's FullName is read.
        /// </summary>
        public void Rreconstruction(System.Windows.Input.ICommand command)
        {
            foreach (var item in models)
            {
                item.Rreconstruction(this, command);
            }
        }
    }
    [XmlRoot("ScriptModel")]
    public class UIScriptModelDefine : ScriptModelDefine
    {
        [XmlIgnore]
        public Guid Uid { get; private set; }
        [XmlIgnore]
        public ScriptModelDefineCollection Parent { get; private set; }
        /// <summary>
        /// Needs Parent. On a model made by the parameterless constructor, Parent is null until
        /// Rreconstruction runs, so reading FullName before then throws.
        /// </summary>
        [XmlIgnore]
        public string FullName
        {
            get
            {
                return Parent.Name + "." + Name;
            }
        }
        [XmlIgnore]
        public System.Windows.Input.ICommand Command { get; set; }

        public UIScriptModelDefine() : base() { }

        /// <summary>
        /// A model created from the UI starts from the template content and gets its Uid and Parent
        /// at once.
        /// </summary>
        public UIScriptModelDefine(ScriptModelDefineCollection parent) : base(true)
        {
            Uid = Guid.NewGuid();
            Parent = parent;
        }

        public void Rreconstruction(ScriptModelDefineCollection parent, System.Windows.Input.ICommand command)
        {
            Uid = Guid.NewGuid();
            Parent = parent;
            Command = command;
        }

        /// <summary>
        /// Deep-copies the persisted members through an XML round trip. The copy gets a new Uid and
        /// shares Parent, while Command, which XML ignores, is left null.
        /// </summary>
        public UIScriptModelDefine Clone()
        {
            string xmlString = ObjectSerializer.SerializeObjectToXml(this);
            var model = (UIScriptModelDefine)ObjectSerializer.DeserializeObjectFromXml(xmlString, typeof(UIScriptModelDefine));
            model.Uid = Guid.NewGuid();
            model.Parent = Parent;
            return model;
        }
    }
}
