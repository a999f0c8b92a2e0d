// Stand-in for the TDMS file library: a group of a .tdms file with its properties and channels.
using System.Collections;
using System.Collections.Generic;

namespace NationalInstruments.Tdms
{
    public class Group : IEnumerable<Channel>
    {
        internal Group(string name)
        {
            Name = name;
            Properties = new Dictionary<string, object>();
            Channels = new Dictionary<string, Channel>();
        }

        public string Name { get; private set; }

        public IDictionary<string, object> Properties { get; private set; }

        public IDictionary<string, Channel> Channels { get; private set; }

        public IEnumerator<Channel> GetEnumerator()
        {
            return Channels.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
