/*
 * Defines one computed signal: a Name and Group, a list of source channel names and a formula
 * text, with change flags and property notifications for a bound view. Setting Name, Group or
 * Formula, replacing Sources, or editing Sources on an instance built with a Model raises the
 * HasDefinitionChanged flag, which stays set until SetChannelUpToDate clears the flags. HasFormula
 * checks the formula with mXparser after rewriting each vK, iK and tK reference into a function
 * call. hasSources and IsUsable ask hasSourcesInLayer about every active layer of the Model. Both
 * hasSourcesInLayer overloads first run checkSourceVCNames, which follows chains of computed
 * sources through the Model to reject empty source lists and loops.
 */
using ALDAVEL.Objects;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using org.mariuszgromada.math.mxparser;

namespace ALDAVEL
{
    [Serializable]
    public class VCDefinition : INotifyPropertyChanged
    {

        /// <summary>
        /// Every layer and source lookup below reads this, so hasSources, IsUsable, the layer
        /// checks and the loop check need an instance built with the Model constructor.
        /// </summary>
        private Model model;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Setters also pass the names of computed properties such as HasFormula and hasSources, so
        /// bound views read them again.
        /// </summary>
        public void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string ID
        {
            get
            {
                // Example: Name "speed" gives "#speed"; the layer checks compare prefixed source
                // names against this.
                return "#" + Name;
            }
        }
        private string m_Name = "";
        public string Name
        {
            get
            {
                return m_Name;
            }
            set
            {
                // There is no equality check, so assigning the same name still notifies and sets
                // the definition-changed flag.
                m_Name = value;
                NotifyPropertyChanged("Name");
                NotifyPropertyChanged("HasFormula");
                NotifyPropertyChanged("hasSources");
                hasDefChanged(true);

            }
        }

        private string m_OldName = "";
        public string OldName
        {
            get
            {
                return m_OldName;
            }
            set
            {
                m_OldName = value;
            }
        }
        private string m_Group;
        public string Group
        {
            get
            {
                return m_Group;
            }

            set
            {
                m_Group = value;
                NotifyPropertyChanged("Group");
                NotifyPropertyChanged("HasFormula");
                NotifyPropertyChanged("hasSources");
                hasDefChanged(true);

            }
        }

        public string SignalID
        {
            get
            {
                // A null Group concatenates as empty, so Group null and Name "x" gives "#x", while
                // Group "A" gives "A#x".
                return Group + "#" + Name;
            }
        }
        public string Description { get; set; } = "";

        private ObservableCollection<string> m_Sources = new ObservableCollection<string>();
        public ObservableCollection<string> Sources
        {
            get { return m_Sources; }
            set
            {
                // Only a different collection instance counts; replacing it marks the definition
                // changed without setting HasSourcesChanged.
                if (m_Sources != value)
                {
                    m_Sources = value;
                    hasDefChanged(true);

                }
            }
        }

        private bool m_HasSourcesChanged = false;
        public bool HasSourcesChanged
        {
            get { return m_HasSourcesChanged; }
            // Only a change to true notifies and sets the definition flag; setting false is
            // silent, and SetChannelUpToDate clears the field directly.
            set
            {
                if (m_HasSourcesChanged != value)
                {
                    m_HasSourcesChanged = value;
                    if (value)
                    {
                        hasDefChanged(true);
                        NotifyPropertyChanged("HasSourcesChanged");
                        NotifyPropertyChanged("hasSources");
                        NotifyPropertyChanged("HasFormula");
                    }
                }
            }
        }

        private string m_Formula = "";
        public string Formula
        {
            get
            {
                return m_Formula;
            }

            set
            {
                // Compares through the getter, so assigning the same text again leaves the change
                // flags untouched.
                if (Formula != value)
                {
                    m_Formula = value;
                    HasFormulaChanged = true;
                }
            }
        }
        public string CompleteFormula
        {
            get
            {
                // Example: two sources and Formula "v1+v2" give "f(v1 , v2 ) = v1+v2"; newlines in
                // the formula are dropped.
                string completeFormula = "f(";
                for (int i = 0; i < Sources.Count; i++)
                {
                    if (i < Sources.Count - 1)
                        completeFormula += "v" + (i + 1).ToString() + " , ";
                    else
                        completeFormula += "v" + (i + 1).ToString();
                }
                completeFormula += " ) = " + Formula.Replace("\n", "");
                return completeFormula;
            }
        }

        private bool m_HasDefinitionChanged = false;
        public bool HasDefinitionChanged
        {
            get { return m_HasDefinitionChanged; }
        }

        /// <summary>
        /// Every caller passes true, so only SetChannelUpToDate turns the flag back to false.
        /// </summary>
        private void hasDefChanged(bool value)
        {
            
            m_HasDefinitionChanged = value;
            NotifyPropertyChanged("HasDefinitionChanged");

        }

        public bool HasFormula
        {
            get
            {
                if (Formula == "")
                    return false;

                // One slot per source plus index 0, so for N sources the names run v0..vN, i0..iN
                // and t0..tN.
                Function[] v = new Function[Sources.Count+1];
                Function[] i = new Function[Sources.Count+1];
                Function[] t = new Function[Sources.Count + 1];
                SignalFunction[] SVs = new SignalFunction[Sources.Count+1];
                SignalFunction[] SIs = new SignalFunction[Sources.Count + 1];
                SignalFunction[] STs = new SignalFunction[Sources.Count + 1];
                string formula;

                // Each name is bound to its own SignalFunction set to index 0, giving mXparser a
                // user function to resolve for vK(...), iK(...) or tK(...).
                for (int k = 0; k < v.Count(); k++)
                {
                    SVs[k] = new SignalFunction();
                    v[k] = new Function("v" + k, SVs[k]);
                    SVs[k].setIndex(0);
                }
                for (int k = 0; k < i.Count(); k++)
                {
                    SIs[k] = new SignalFunction();
                    i[k] = new Function("i" + k, SIs[k]);
                    SIs[k].setIndex(0);
                }
                for (int k = 0; k < t.Count(); k++)
                {
                    STs[k] = new SignalFunction();
                    t[k] = new Function("t" + k, STs[k]);
                    STs[k].setIndex(0);
                }

                formula = Formula;
                // Rewrites bare references into calls. The regex requires that the name is not
                // followed by "(" or a digit, so v1 skips v12 and anything already rewritten,
                // which also ends each while loop. Example with two sources and "v1+t2": K=2 turns
                // t2 into t2(0), K=1 turns v1 into v1(i1(0)), giving "v1(i1(0))+t2(0)".
                for (int i2 = Sources.Count(); i2 >= 0; i2--)
                {
                    var regV = new Regex("v" + i2 + @"([^\(\d]|$)");
                    while (regV.Matches(formula).Count > 0)
                    {
                        var match = regV.Match(formula);
                        // The text goes right after the name, ahead of the captured following
                        // character.
                        formula = formula.Insert(match.Index + ("v" + i2).Length, "(i" + i2 + "(0))"); //Index start from 0
                    }
                    var regI = new Regex("i" + i2 + @"([^\(\d]|$)");
                    while (regI.Matches(formula).Count > 0)
                    {
                        var match = regI.Match(formula);
                        formula = formula.Insert(match.Index + ("i" + i2).Length, "(0)"); //Index start from 0
                    }
                    var regT = new Regex("t" + i2 + @"([^\(\d]|$)");
                    while (regT.Matches(formula).Count > 0)
                    {
                        var match = regT.Match(formula);
                        formula = formula.Insert(match.Index + ("t" + i2).Length, "(0)"); //Index start from 0
                    }
                }
                // All 3*(N+1) functions are passed together, so checkSyntax sees every name the
                // rewrite can produce.
                Function[] totalFunctions = new Function[v.Count() + i.Count() + t.Count()];
                v.CopyTo(totalFunctions, 0);
                i.CopyTo(totalFunctions, v.Count());
                t.CopyTo(totalFunctions, v.Count() + i.Count());
                return new Expression(formula, totalFunctions).checkSyntax();
            }
        }

        public bool hasSources
        {
            get
            {
                // Starts true, so with no active layers the result is true; any active layer that
                // fails hasSourcesInLayer makes it false.
                bool ret = true;
                foreach (LayerInfo li in model.ActiveLayerInfo)
                {

                    if (!hasSourcesInLayer(li))
                        ret = false;
                }
                return ret;
            }
        }

        private bool m_HasFormulaChanged = false;
        public bool HasFormulaChanged
        {
            get { return m_HasFormulaChanged; }
            set
            {
                // Stored on every assignment, but only true notifies and sets the definition flag.
                m_HasFormulaChanged = value;
                if (value)
                {
                    hasDefChanged(true);
                    NotifyPropertyChanged("HasFormulaChanged");
                    NotifyPropertyChanged("HasFormula");
                }
            }
        }

        public bool IsUsable
        {
            get
            {
                // Needs at least one active layer whose sources resolve and a formula that passes
                // HasFormula; unlike hasSources, no active layers gives false.
                bool ret = false;
                foreach (LayerInfo li in model.ActiveLayerInfo)
                {

                    if (hasSourcesInLayer(li))
                        ret = true;
                }
                if (!HasFormula)
                    ret = false;

                return ret;
            }
        }

        public VCDefinition(Model model)
        {
            this.model = model;
            // The handler is attached to the collection made by the field initializer, so adding
            // or removing entries in it sets HasSourcesChanged.
            this.Sources.CollectionChanged += (s, e) => {
                HasSourcesChanged = true;
            };
        }

        /// <summary>
        /// Leaves model null and attaches no handler to Sources, so members that read model need an
        /// instance built with a Model.
        /// </summary>
        public VCDefinition()
        {

        }

        public void SetChannelUpToDate()
        {
            // Writes the fields directly, so no PropertyChanged fires; OldName keeps the Name as
            // of this call.
            m_OldName = Name;
            m_HasDefinitionChanged = false;
            m_HasFormulaChanged = false;
            m_HasSourcesChanged = false;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// layer is 1-based and indexes model.LayerInfos at layer - 1. A failed loop check or a
        /// live-data layer gives false at once. Sources are compared with ID as they stand, with no
        /// "#" added, and a source that is a known computed channel is checked again in the same
        /// layer by recursion.
        /// </summary>
        public bool hasSourcesInLayer(int layer)
        {
            bool ret = true; ;
            if (!(checkSourceVCNames() && !model.LayerInfos[layer - 1].IsLiveData))
            {
                return false;
            }
            List<string> VCIDs = new List<string>();
            foreach (VCDefinition vcLoop in model.VirtualChannel_Definitions)
            {
                VCIDs.Add(vcLoop.Name);
            }
            if (VCIDs.Count == 0)
            {
                ret = false;
            }

            foreach (string source in Sources)
            {
                LayerInfo l = model.LayerInfos[layer - 1];

                bool isBasic = false;
                bool isVC = false;

                // A matching layer signal decides basic versus computed; a match among the Model's
                // computed channels also sets isVC, but isBasic wins when both are set.
                if (l.SignalDefinitions.Where(x => x.ID == source).Count() > 0)
                {
                    var t = l.SignalDefinitions.Where(x => x.ID == source).FirstOrDefault();
                    isVC = t.IsVirtualChannel;
                    isBasic = !t.IsVirtualChannel;
                }

                if (model.VirtualChannel_Definitions.Where(x => x.ID == source).Count() > 0) isVC = true;

                if (isBasic)
                {
                    ret = true;
                }
                else if (isVC)
                {
                    var t = model.VirtualChannel_Definitions.Where(x => x.ID == source).FirstOrDefault();
                    ret = t.hasSourcesInLayer(layer);

                }
                else if (!isVC && !isBasic)
                {

                    ret = false;
                }

                // One source that fails decides the whole check, whatever the later sources give.
                if (!ret) break;


            }
            if (Sources.Count == 0)
                ret = false;

            return ret;
        }

        /// <summary>
        /// Every source must resolve in this layer for a true result: first among
        /// SignalDefinitions, then SignalBuffer, then the Model's computed channels, all by ID.
        /// Example: source "speed" is looked up as "#speed", while "A#speed" is used unchanged.
        /// </summary>
        public bool hasSourcesInLayer(LayerInfo layer)
        {
            bool ret = false; ;
            if (!(checkSourceVCNames() && !layer.IsLiveData))
            {
                return false;
            }
            List<string> BasicChannelIDs = layer.SignalDefinitions.Where(x => !x.IsVirtualChannel).Select(x => x.ID).ToList();
            if (BasicChannelIDs.Count == 0)
            {
                ret = false;
            }
            foreach (string source in Sources)
            {
                string id = source;
                if (!id.Contains("#"))
                    id = "#"+source;
                SignalDefinition l = layer.SignalDefinitions.Where(x => x.ID == id).FirstOrDefault();
                
                if (l == null)
                    l = layer.SignalBuffer.Where(x => x.ID == id).FirstOrDefault();

                VCDefinition v = model.VirtualChannel_Definitions.Where(x => x.ID == id).FirstOrDefault();
                // A source found nowhere fails the whole check at once.
                if (l == null && v == null)
                {
                    return false;
                }
                if (l != null && !l.IsVirtualChannel)
                {
                    ret = true;
                }
                else if (v != null)
                {
                    // A known computed channel counts as resolved here without its own sources
                    // being checked in this layer.
                    ret = true;

                }
                else if (l != null && l.IsVirtualChannel)
                {

                    // A computed signal in the layer without a matching definition in the Model
                    // fails.
                    return false;
                }
            }

            if (Sources.Count == 0)
                ret = false;

            return ret;
        }
        public VCDefinition getCopy()
        {
            // MemberwiseClone makes a shallow copy: the copy shares model, the Sources collection
            // and the PropertyChanged subscribers, and edits to that shared collection still set
            // this instance's HasSourcesChanged.
            return this.MemberwiseClone() as VCDefinition;
        }


        /// <summary>
        /// This returns false for a channel without sources, or when any source chain leads back to
        /// a channel already on that chain, starting from this channel's own Name. Lookup at this
        /// level matches SignalID, so a bare name matches a channel whose Group is empty or unset.
        /// </summary>
        public bool checkSourceVCNames()
        {
            if (Sources.Count == 0)
                return false;
            List<bool> ret = new List<bool>();
            List<string> IDs = new List<string>();
            // Example: A with source B and B with source A: B's check gets the path [A], adds B,
            // then finds A on the path and fails.
            IDs.Add(this.Name);
            foreach (string source in Sources)
            {
                
                string id = source;
                if (!id.Contains("#"))
                    id = "#"+source;
                // Sources that are not computed channels, such as basic signals or unknown names,
                // pass here; whether they exist is left to hasSourcesInLayer.
                if (model.VirtualChannel_Definitions.Where(x => x.SignalID == id).Count() == 0)
                {
                    ret.Add(true);
                    continue;
                }
                bool b = model.VirtualChannel_Definitions.Where(x => x.SignalID == id).FirstOrDefault().CheckSourceVCNamesRec(new List<string>(IDs));
                ret.Add(b);
            }
            if (ret.Contains(false))
                return false;
            return true;
        }
        /// <summary>
        /// Deeper levels match sources by SignalID like the first level. Each source gets its own
        /// copy of the path, so only a channel already on that path counts as a loop. A computed
        /// source with no sources of its own fails the check.
        /// </summary>
        private bool CheckSourceVCNamesRec(List<string> IDs)
        {
            if (Sources.Count == 0)
                return false;
            if (IDs.Contains(this.Name))
                return false;
            else
            {
                IDs.Add(this.Name);
                List<bool> ret = new List<bool>();

                foreach (string source in Sources)
                {
                    // Raw source text is compared with names on the path; a source written as
                    // "G#A" misses here but is caught one level down, when its own Name is already
                    // on the path.
                    if (!IDs.Contains(source))
                    {
                        string id = source;
                        if (!id.Contains("#"))
                            id = "#" + source;
                        if (model.VirtualChannel_Definitions.Where(x => x.SignalID == id).Count() == 0)
                        {
                            ret.Add(true); continue;
                        }
                        else
                        {
                            bool t = model.VirtualChannel_Definitions.Where(x => x.SignalID == id).FirstOrDefault().CheckSourceVCNamesRec(new List<string>(IDs));
                            ret.Add(t);
                        }

                    }
                    else
                    {
                        return false;
                    }
                }
                if (ret.Contains(false))
                    return false;
                return true;
            }
        }

    }
}
