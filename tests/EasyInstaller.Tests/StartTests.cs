/*
 * Checks that a newly shown wizard opens on p1, titled Welcome in English, with the Next label and
 * the language box visible.
 */
using System.Windows.Forms;
using Xunit;

namespace EasyInstaller.Tests
{
    public class StartTests
    {
        [Fact]
        public void OpensOnTheWelcomePage()
        {
            using (Wizard wizard = new Wizard())
            {
                Assert.Equal("p1", wizard.Current);
                Assert.Equal("Welcome", wizard.Field<Label>("title").Text);
                Assert.True(wizard.Field<Label>("next").Visible);
                Assert.True(wizard.Field<ComboBox>("language").Visible);
            }
        }
    }
}
