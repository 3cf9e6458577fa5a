/*
 * Sets the language box of a shown wizard to index 1 and then back to index 0. It checks that the
 * Next label and the title take the Chinese texts and then the English ones.
 */
using System.Windows.Forms;
using Xunit;

namespace EasyInstaller.Tests
{
    public class LanguageTests
    {
        [Fact]
        public void ChineseThenEnglishReplacesTheTextsBothWays()
        {
            using (Wizard wizard = new Wizard())
            {
                ComboBox language = wizard.Field<ComboBox>("language");
                Label next = wizard.Field<Label>("next");
                Label title = wizard.Field<Label>("title");

                language.SelectedIndex = 1;
                Assert.Equal("下一步", next.Text);
                Assert.Equal("歡迎", title.Text);
                // Changing the language must leave the wizard on the welcome page.
                Assert.Equal("p1", wizard.Current);

                language.SelectedIndex = 0;
                Assert.Equal("Next", next.Text);
                Assert.Equal("Welcome", title.Text);
            }
        }
    }
}
