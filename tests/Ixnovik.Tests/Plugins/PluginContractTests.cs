using System;
using Cyroto.MvxPlugins.Location.Core;
using Mirevo.MvxPlugins.Application;
using Mqtt.Plugin.M2Mqtt;
using Xunit;

namespace Ixnovik.Tests.Plugins
{
    public class PluginContractTests
    {
        [Fact]
        public void Region_radar_tells_its_listeners_of_entering_and_leaving_until_they_unsubscribe()
        {
            var radar = new RegionRadar(new Region(-22.9, -47.06, 150), "office");
            var seen = "";
            EventHandler entered = (sender, e) => seen += ((RegionRadar)sender).Identifier + " in;";
            radar.RegionEntered += entered;
            radar.RegionLeft += (sender, e) => seen += "out;";

            radar.PerformRegionEntered();
            radar.PerformRegionLeft();
            radar.RegionEntered -= entered;
            radar.PerformRegionEntered();

            Assert.Equal("office in;out;", seen);
            Assert.Equal(150, radar.Region.Radius);
        }

        [Fact]
        public void A_refused_connection_reads_its_code_and_an_unknown_code_still_says_refused()
        {
            ConnectionException known = new ConnectionRefusedException(4);
            var unknown = new ConnectionRefusedException(9);

            Assert.Equal("Connection refused: bad user name or password", known.Message);
            Assert.Equal("Connection refused: unknown reason", unknown.Message);
            Assert.Equal(9, unknown.ErrorCode);
        }

        [Fact]
        public void An_alert_with_a_dismiss_label_can_be_closed_and_offers_other_actions_only_once_set()
        {
            var alert = new Alert("Close");
            Assert.True(alert.Negative.IsAvailable);
            Assert.NotNull(alert.Negative.Callback);
            Assert.False(alert.Positive.IsAvailable);

            var confirmed = false;
            alert.SetPositiveAction("Send", () => confirmed = true);
            alert.Positive.Callback();

            Assert.True(alert.Positive.IsAvailable);
            Assert.Equal("Send", alert.Positive.Label);
            Assert.True(confirmed);
        }
    }
}
