using System.Linq;
using System.Threading.Tasks;
using peltanix.Views;
using peltanix.Views.Handy;
using Xamarin.Forms;
using Xunit;

namespace peltanix.Tests
{
    public class StartTests : RunningProgram
    {
        [Fact]
        public async Task Tablet_StartsWithTheStartPageAndItsSevenTiles()
        {
            await StartAsync();

            Assert.IsType<StartPage>(TopPage());
            Assert.Equal(7, Main.StartPageItems.Count);
            Assert.Equal(5, Main.BelegListe.Count);
        }

        [Fact]
        public async Task Phone_StartsWithTheMasterDetailPage()
        {
            await StartAsync("Phone");

            Assert.IsType<StartPageHandy>(App.MainPage);
            Assert.IsType<BasePage>(TopPage());
        }
    }
}
