/*
 * Checks that setProperties on the object models still applies a JSON fragment's fields that come
 * after a field whose value is null.
 */
using ALDAVEL.SSLTCP_Client.AlkamelObjectModels;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ALDAVEL.Tests
{
    // The timing client needs an SSL server; this takes the fragments it hands the object models.
    public class TimingTests
    {
        [Fact]
        public void FragmentFieldsAfterANullValueAreStillApplied()
        {
            StandingsObject standings = new StandingsObject();
            // The null note precedes overall, so participant "7" gets lap 3 only if applying
            // continues past the null.
            standings.setProperties(JObject.Parse("{\"note\":null,\"overall\":{\"participantDetails\":{\"7\":{\"currentLap\":3}}}}"));
            Assert.Equal(3, standings.Overall.ParticipantDetails["7"].CurrentLap);

            ParticipantDetailsObject.Sector sector = new ParticipantDetailsObject.Sector();
            // The null isValid comes first; number and time follow it.
            sector.setProperties(JObject.Parse("{\"isValid\":null,\"number\":2,\"time\":31000}"));
            Assert.Equal(2, sector.Number);
            Assert.Equal(31000, sector.Time);
        }
    }
}
