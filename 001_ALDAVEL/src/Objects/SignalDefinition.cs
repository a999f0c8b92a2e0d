/*
 * Names one signal by source group and channel name, with an optional display group that falls
 * back to the source group when unset. Group, SourceGroup and Tag are marked XmlIgnore, and ID has
 * no setter, so XML serialization keeps only Name, EnumName and IsVirtualChannel.
 */
using System.Xml.Serialization;

namespace ALDAVEL.Objects
{
    [System.Serializable]
    public class SignalDefinition
    {
        public string Name { get; set; }
        public string EnumName { get; set; }
        private string m_Group = "";

        [XmlIgnore]
        public string Group
        {
            get
            {
                // A null or empty custom group yields SourceGroup.
                if (m_Group == null || m_Group == "")
                    return SourceGroup;

                return m_Group;
            }
            set
            {
                if (m_Group == value) return;

                m_Group = value;
            }
        }


        [XmlIgnore]
        public bool HasCustomGroup
        {
            get
            {
                return Group == SourceGroup;
            }

        }
        [XmlIgnore]
        public string SourceGroup { get; set; } = "";
        [XmlIgnore]
        public string Tag = "";

        public bool IsVirtualChannel { get; set; }



        public string ID
        {
            get
            {
                // e.g. source group "Engine" and name "Rpm" give "Engine#Rpm".
                return SourceGroup + "#" + Name;
            }
        }

        public void SetSourceGroup(string value)
        {
            SourceGroup = value;
        }

        public override string ToString()
        {

            return ID;
        }

      
    }
}
