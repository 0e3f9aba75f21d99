using System.Linq;
using System.Threading.Tasks;
using EscalationBrowser;
using Jalmetro.TachyonNET;
using Xunit;

namespace Jalmetro.TachyonNET.Tests
{
    [Collection("Tachyon")]
    public class GamePropertyTests
    {
        [Fact]
        public async Task Properties_come_from_the_config_file_one_key_or_all()
        {
            var one = await GameProperty.GetGameProperty("region").RunAsTask<GameProperty.GetGamePropertyResponse_t>();
            Assert.Equal(new[] { "region=Europe" }, one.Items.Select(i => i.Key + "=" + i.Value));

            var all = await GameProperty.GetAllGameProperties().RunAsTask<GameProperty.GetGamePropertyResponse_t>();
            Assert.Equal(new[] { "season=4", "region=Europe" }, all.Items.Select(i => i.Key + "=" + i.Value));
        }
    }
}
