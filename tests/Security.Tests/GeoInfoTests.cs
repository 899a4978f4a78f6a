using System.Globalization;
using MideRia.Tools;
using Xunit;

namespace Security.Tests
{
    public class GeoInfoTests
    {
        [Fact]
        public void GetGeoInformation_IsChinaFollowsTheRegionalFormat()
        {
            CultureInfo saved = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("zh-CN");
                GeoInfoHelper.GetGeoInformation();
                Assert.True(GeoInfoHelper.IsChina);

                CultureInfo.CurrentCulture = new CultureInfo("zh-TW");
                GeoInfoHelper.GetGeoInformation();
                Assert.False(GeoInfoHelper.IsChina);

                CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
                GeoInfoHelper.GetGeoInformation();
                Assert.False(GeoInfoHelper.IsChina);
            }
            finally
            {
                CultureInfo.CurrentCulture = saved;
            }
        }
    }
}
